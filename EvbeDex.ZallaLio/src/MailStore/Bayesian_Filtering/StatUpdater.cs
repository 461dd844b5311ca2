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
    /// These tables and tokenizers are not read or written by any member of this class.
    /// </summary>
    private Hashtable spamHT = new Hashtable();
    private Hashtable nonSpamHT = new Hashtable();

    private Tokenizer spamTokenizer = new Tokenizer();
    private Tokenizer goodTokenizer = new Tokenizer();

    public StatUpdater()
    {
    }

    /// <summary>
    /// Learns each spam folder in turn, at most maxFilesPerFolder files of it, into the stat file
    /// destinationFile, averaged with the counts it already holds.
    /// </summary>
    public void UpdateSpamStatistics(string destinationFile, string[] spamFolders, int maxFilesPerFolder)
    {
        // Loop thru specified spam folders
        foreach (string folder in spamFolders)
            new BayesianFilterUpdater(new BayesianFilter(destinationFile), new string[] { folder }, new string[0], destinationFile, maxFilesPerFolder).DoUpdate();
    }

    private void spamTokenizer_newTokensEvent(string token)
    {
    }
}
}
