namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
using System.Collections;


using EvbeDex.Common;

/// <summary>
/// Summary description for StatUpdater.
/// </summary>
public class StatUpdater
{
    /// <summary>
    /// These tables and goodTokenizer are not read or written by any shown member.
    /// </summary>
    private Hashtable spamHT = new Hashtable();
    private Hashtable nonSpamHT = new Hashtable();

    private Tokenizer spamTokenizer = new Tokenizer();
    private Tokenizer goodTokenizer = new Tokenizer();

    public StatUpdater()
    {
    }

    /// <summary>
    /// destinationFile and maxFilesPerFolder are not used; each call adds another handler, so
    /// repeated calls raise the event once more per token.
    /// </summary>
    public void UpdateSpamStatistics(string destinationFile, string[] spamFolders, int maxFilesPerFolder)
    {
        // Add the token event handler for new tokens
        spamTokenizer.newTokensEvent += new NewTokensDelegate(spamTokenizer_newTokensEvent);

        // Loop thru specified spam folders
        foreach (string folder in spamFolders)
            spamTokenizer.AnalyzeFolder(folder);
    }

    private void spamTokenizer_newTokensEvent(string token)
    {
    }
}
}
