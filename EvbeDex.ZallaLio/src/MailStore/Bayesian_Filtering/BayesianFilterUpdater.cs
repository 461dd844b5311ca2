namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;

/// <summary>
/// Summary description for SpamUpdater.
/// </summary>
public class BayesianFilterUpdater
{
    // Event delegates
    public event FolderAnalysisProgressDelegate spamFolderProgressEvent
    {
        // Synchronized accessors lock the instance so adds and removes from several threads do not
        // lose handlers.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { spamProgressDelegate += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { spamProgressDelegate -= value; }
    }

    public event FolderAnalysisProgressDelegate hamFolderProgressEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { hamProgressDelegate += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { hamProgressDelegate -= value; }
    }

    public event UpdateCompletionDelegate updateCompletionEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { updateDelegate += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { updateDelegate -= value; }
    }

    private FolderAnalysisProgressDelegate spamProgressDelegate = null;
    private FolderAnalysisProgressDelegate hamProgressDelegate = null;
    private UpdateCompletionDelegate updateDelegate = null;

    /// <summary>
    /// Same Hashtable object as the filter's tokenHT, so counts collected here land in the table
    /// the filter reads from.
    /// </summary>
    private Hashtable tokensHT = new Hashtable();

    private BayesianFilter bFilter = null;

    private string[] spamFolderPaths = new string[0];
    private string[] hamFolderPaths = new string[0];

    private Tokenizer spamTokenizer = new Tokenizer();
    private Tokenizer hamTokenizer = new Tokenizer();

    /// <summary>
    /// Limit counted over all spam folders together, and separately over all ham folders.
    /// </summary>
    private int maxFilesToProcess = 3000;
    private string savePath;

    private int hamFilesProcessed = 0;
    private int spamFilesProcessed = 0;

    private ArrayList filesToCleanList = new System.Collections.ArrayList();

    public BayesianFilterUpdater(BayesianFilter bFilter, string[] spamFolderPaths, string[] hamFolderPaths, string savePath, int maxFilesToProcess)
    {
        // If the filter isn't loaded, load it
        if (!bFilter.Loaded)
            bFilter.Load();

        this.bFilter = bFilter;
        // Loaded entries carry the counts read from the file, so the new counts are averaged with them.
        this.tokensHT = bFilter.tokenHT;

        this.spamFolderPaths = spamFolderPaths;
        this.hamFolderPaths = hamFolderPaths;
        this.savePath = savePath;
        this.maxFilesToProcess = maxFilesToProcess;

        spamTokenizer.newTokensEvent += new NewTokensDelegate(spamTokenizer_newTokensEvent);
        hamTokenizer.newTokensEvent += new NewTokensDelegate(hamTokenizer_newTokensEvent);
    }

    /// <summary>
    /// Runs the whole update on a new thread and returns at once; completion is signalled by
    /// updateCompletionEvent.
    /// </summary>
    public void DoUpdate(bool highPriority)
    {
        // The thread runs on this instance, so the per-run counters and tokenizers are shared with
        // any other call.
        Thread updateThread = new Thread(new ThreadStart(DoUpdate));

        if (highPriority)
            updateThread.Priority = ThreadPriority.AboveNormal;

        updateThread.Start();
    }

    public void DoUpdate()
    {
        // Analyze the spam folders
        AnalyzeSpamFolders();

        // Analyze the non spam folders
        AnalyzeHamFolders();

        // Write the new token values out to disk
        WriteTokens();

        // Flag complete
        Finished();
    }


    public void AnalyzeSpamFolders()
    {
        string[] files;

        // Loop thru folders
        foreach (string folderPath in spamFolderPaths)
        {
            // Ensure the folder exists
            if (!Directory.Exists(folderPath))
                continue;

            // Get the set of files in the folder
            files = Directory.GetFiles(folderPath, "*.eml");
            // Whole file arrays are collected here; the list is not read elsewhere in this class.
            filesToCleanList.Add(files);

            // Analyze each file
            for (int i = 0; i < files.Length; i++)
            {
                // Reports per-folder progress as total files and 1-based index.
                if (spamProgressDelegate != null)
                    spamProgressDelegate(files.Length, i + 1);

                spamTokenizer.AnalyzeFile(files[i]);
                // Checked after analysing, so exactly maxFilesToProcess files are read before
                // stopping.
                if (++spamFilesProcessed >= maxFilesToProcess)
                    break;
            }

            // Stops the outer folder loop too once the shared limit is reached.
            if (spamFilesProcessed >= maxFilesToProcess)
                return;
        }
    }

    public void AnalyzeHamFolders()
    {
        string[] files;

        // Loop thru folders
        foreach (string folderPath in hamFolderPaths)
        {
            // Ensure the folder exists
            if (!Directory.Exists(folderPath))
                continue;

            // Get the set of files in the folder
            files = Directory.GetFiles(folderPath, "*.eml");
            filesToCleanList.Add(files);

            // Analyze each file
            for (int i = 0; i < files.Length; i++)
            {
                if (hamProgressDelegate != null)
                    hamProgressDelegate(files.Length, i + 1);

                hamTokenizer.AnalyzeFile(files[i]);
                // Checked after analysing, so exactly maxFilesToProcess files are read before
                // stopping.
                if (++hamFilesProcessed >= maxFilesToProcess)
                    break;
            }

            // Stops the outer folder loop too once the shared limit is reached.
            if (hamFilesProcessed >= maxFilesToProcess)
                return;
        }
    }

    private void WriteTokens()
    {
        // The old file is deleted first so OpenWrite does not leave stale bytes after a shorter
        // write.
        if (File.Exists(savePath))
            File.Delete(savePath);

        // Lock the hash table so we can copy it into an arraylist
        ArrayList tokenItems;
        // The values are copied under the lock so the write loop does not iterate a table other
        // threads may change.
        lock (tokensHT.SyncRoot)
            tokenItems = new ArrayList(tokensHT.Values);

        // Both header counts are written as 10000 to match the BIAS scale used for the weighted
        // counts.
        using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(savePath)))
        {
            // Write to the file
            writer.Write(10000); // spamCount
            writer.Write(10000); // goodCount
            foreach( Token tokenItem in tokenItems )
            {
                // Same minimum of 5 occurrences that Load uses, applied before weighting.
                if (tokenItem.hamCount + tokenItem.spamCount +
                    tokenItem.newHamCount + tokenItem.newSpamCount<5)
                    continue;

                // Take the old bias into account
                UpdateWeightedCounts(tokenItem);

                // Write the token and counts
                writer.Write( tokenItem.token );
                // Written as uint after weighting; Load reads the spam count first, then the ham
                // count.
                writer.Write( tokenItem.spamCount );
                writer.Write( tokenItem.hamCount );
            }
        }
    }

    private void UpdateWeightedCounts(Token tokenItem)
    {
        // Counts are rescaled to a base of 10000 messages. Example: a token in 30 of 300 new spam
        // files gives 0.1 * 10000 = 1000, averaged with an old count of 400 to 700.
        const int BIAS = 10000;
        uint spamSum = 0;
        uint hamSum = 0;

        // A side with no files read keeps its old counts.
        if (spamFilesProcessed > 0)
        {
            // Update the spam count
            double factor = ((double)tokenItem.newSpamCount/(double)spamFilesProcessed);
            spamSum = (uint)(factor * BIAS);
            spamSum += tokenItem.spamCount;
            // Halving averages the new and old counts with equal weight.
            tokenItem.spamCount = spamSum/2;
        }

        if (hamFilesProcessed > 0)
        {
            // Update the non spam count
            double factor = ((double)tokenItem.newHamCount/(double)hamFilesProcessed);
            hamSum = (uint)(factor*BIAS);
            hamSum += tokenItem.hamCount;
            tokenItem.hamCount = hamSum/2;
        }
    }

    /// <summary>
    /// Raise the completed event
    /// </summary>
    private void Finished()
    {
        // Raised on the update thread, not the caller's.
        if (updateDelegate != null)
            updateDelegate();
    }

    /// <summary>
    /// Spam token event
    /// </summary>
    /// <param name="token"></param>
    private void spamTokenizer_newTokensEvent(string token)
    {
        // Called once per distinct token per file, so counts are files containing the token, not
        // occurrences.
        Token tokenItem;

        // Lock the has table while we use it
        lock (tokensHT.SyncRoot)
        {
            // if the token exists then use its value in the hash table
            if (tokensHT.Contains(token))
                tokenItem = (Token) tokensHT[token];
            else
            {
                // No token exists so just create a new one and add it to the table
                tokenItem = new Token(token);
                tokensHT.Add(token, tokenItem);
            }

            // Increment the new spam count
            tokenItem.newSpamCount++;
        }
    }

    /// <summary>
    /// Ham (non-spam) token event
    /// </summary>
    /// <param name="token">token to lookup</param>
    private void hamTokenizer_newTokensEvent(string token)
    {
        Token tokenItem;

        // Lock the has table while we use it
        lock (tokensHT.SyncRoot)
        {
            // if the token exists then use its value in the hash table
            if (tokensHT.Contains(token))
                tokenItem = (Token) tokensHT[token];
            else
            {
                // New tokens start with all counts at 0.
                tokenItem = new Token(token);
                tokensHT.Add(token, tokenItem);
            }

            // Increment the new non spam count
            tokenItem.newHamCount++;
        }
    }
}
}
