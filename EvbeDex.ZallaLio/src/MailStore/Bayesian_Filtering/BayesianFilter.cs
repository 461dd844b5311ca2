namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
using System;
using System.IO;
using System.Collections;

/// <summary>
/// Summary description for Filter.
/// </summary>
public class BayesianFilter
{
    /// <summary>
    /// returns whether or not the filter is already loaded
    /// </summary>
    public bool Loaded
    {
        // True only after a Load that read the whole file without throwing; Reload sets it back to
        // false.
        get { return loaded; }
    }

    /// <summary>
    /// Upper size of each of the spam and good candidate lists kept while loading.
    /// </summary>
    private int maxListSize = 3500;
    private string statFilePath;
    private bool loaded = false;

    /// <summary>
    /// Start at 1 and are replaced by the file header on Load.
    /// </summary>
    private uint spamCount = 1;           // Total number of spam messages
    private uint goodCount = 1;           // Total number of non spam messages

    // A hashtable of already loaded tokens
    public Hashtable tokenHT = new Hashtable();

    // Default probability if not found
    private double defaultProbability = .40;

    /// <summary>
    /// Constructor that setups up the pertinent data
    /// </summary>
    /// <param name="statFilePath"></param>
    public BayesianFilter(string statFilePath)
    {
        // The file is not opened here; Load reads it on first use.
        this.statFilePath = statFilePath;
    }

    /// <summary>
    /// Clears the hashtable and marks loaded false.
    /// </summary>
    public void Reload()
    {
        lock (tokenHT.SyncRoot)
        {
            // Clearing and unflagging under one lock keeps GetSpamProbability from seeing a
            // cleared table still marked loaded.
            tokenHT.Clear();
            loaded = false;
        }
    }

    /// <summary>
    /// Load the .stat file into the hashtable array for look up
    /// </summary>
    public void Load()
    {
        // Stat file layout: two UInt32 message counts, then records of a length-prefixed string
        // and two UInt32 counts (spam, good), matching what BayesianFilterUpdater writes.
        string tokenHash;       // Value used to store the token hash from the file
        uint spamFreq;          // Value used to store the spam frequency from the file
        uint goodFreq;          // Value used to store the non spam frequency from the file

        float spamProb = 0.40F;         // Value used to store the spam probability from the array
        float goodProb = 0.40F;         // Value used to store the non spam probability from the array

        // Lowest probabilities of the least significant tokens in the top list
        float lowestSpamProb = 0;
        float lowestGoodProb = 0;

        // Array lists used for word filtering testing
        // They will temporarily store the most significant bits for testing
        ArrayList SpamList = new ArrayList(1100);
        // Candidates are Token objects; the good list stores the good probability and is flipped
        // to 1 - p when put in the table.
        ArrayList GoodList = new ArrayList(1100);

        lock (tokenHT.SyncRoot)
        {
            // Check to see if we have already loaded the stat file
            if (loaded)
                return;

            // Any read or parse failure leaves loaded false, so the next GetSpamProbability tries
            // Load again.
            try
            {
                // Setup the file read
                using (BinaryReader reader = new BinaryReader( File.OpenRead(statFilePath)))
                {
                    // Read the two counters
                    spamCount = reader.ReadUInt32();
                    // Both counts are divisors in the token formulas; a header count of 0 makes
                    // the matching formula return 0.
                    goodCount = reader.ReadUInt32();

                    // Loop through the file feeding in the hash table starting with a
                    while (reader.PeekChar() != -1)
                    {
                        // PeekChar decodes a character to test for end of data, so it is the
                        // end-of-stream check for this loop.
                        tokenHash = reader.ReadString();
                        spamFreq = reader.ReadUInt32();
                        goodFreq = reader.ReadUInt32();

                        // Every token keeps its counts, so the next update averages with them;
                        // tokens left without a probability yield the default.
                        Token counted = new Token(tokenHash);
                        counted.spamCount = spamFreq;
                        counted.hamCount = goodFreq;
                        tokenHT[tokenHash] = counted;

                        // Minimum number of token occurances required to be used
                        if (spamFreq+goodFreq<5)
                            continue;

                        // Calculate the spam and non spam probabilities
                        // If the token probaility already exists,
                        // the old probability is overwitten
                        try
                        {
                            // Throws when a token count exceeds its message count; the catch then
                            // falls back to 0.40 for both, which is under the 0.90 cut and drops
                            // the token.
                            spamProb = CalculateTokenSpamProbability(spamFreq, spamCount, goodFreq, goodCount);
                            goodProb = CalculateTokenGoodProbability(spamFreq, spamCount, goodFreq, goodCount);
                        }
                        catch
                        {
                            spamProb = 0.40F;
                            goodProb = 0.40F;
                        }

                        // Only tokens at 0.90 or more for one side are kept. With the clamp to
                        // 0.01..0.99, a token seen 9 times in spam per 1 in good messages (equal
                        // totals) gives 0.90.
                        if (spamProb < 0.90 && goodProb < 0.90)
                            continue;

                        // The branch is chosen on the spam list's size alone, so the good list
                        // grows without trimming until the spam list fills.
                        if(SpamList.Count < maxListSize)
                        {
                            if (spamProb >= 0.90)
                                SpamList.Add( new Token(tokenHash, spamProb) );
                            if (goodProb >= 0.90)
                                GoodList.Add( new Token(tokenHash, goodProb) );
                        }
                        else
                        {
                            // If the probability is higher than the bin min probability
                            if (spamProb > lowestSpamProb)
                            {
                                // Insert the item and sort later
                                SpamList.Add(new Token(tokenHash, spamProb));
                                // Lists are allowed 100 extra items before sorting, so the sort
                                // runs once per 100 additions rather than on every one.
                                if(SpamList.Count >= maxListSize+100)
                                    SortAndTrim(SpamList,maxListSize);
                            }

                            // If the probability is higher than the bin min probability
                            if (goodProb > lowestGoodProb)
                            {
                                // Insert the item and sort later
                                GoodList.Add(new Token(tokenHash, goodProb));
                                if(GoodList.Count >= maxListSize+100)
                                    SortAndTrim(GoodList,maxListSize);
                            }
                        }
                    }
                }

                // Make sure the list is within its limits
                if(SpamList.Count >= maxListSize)
                    this.SortAndTrim(SpamList,maxListSize);
                // After trimming, each list keeps items 0..maxListSize, i.e. maxListSize + 1
                // entries.
                if(GoodList.Count >= maxListSize)
                    this.SortAndTrim(GoodList,maxListSize);

                // Add the non-zero values to the hash table
                foreach ( Token item in SpamList )
                    ((Token) tokenHT[item.token]).probability = item.probability;

                // Add the non-zero values to the hash table
                foreach ( Token item in GoodList )
                    if ( ((Token) tokenHT[item.token]).probability == 0 )
                        ((Token) tokenHT[item.token]).probability = 1-item.probability;

                // Spam entries are added first, so a token on both lists keeps its spam
                // probability.
                loaded = true;
            }
            catch (Exception)
            {
                loaded = false;
                // The table may hold entries added before the failure; loaded stays false.
                return;
            }
        }
    }

    /// <summary>
    /// Loads on first use. Unknown tokens, or a stored probability of exactly 0, yield the 0.40
    /// default.
    /// </summary>
    public double GetSpamProbability(string token)
    {
        if (!loaded)
            Load();

        double prob = 0;

        lock (tokenHT.SyncRoot)
        {
            // Lookup the according probability.
            if (tokenHT.Contains(token))
            {
                Token tokenItem = (Token) tokenHT[token];

                prob = tokenItem.probability;
            }
            // Returned inside the lock so the read and the default choice see one table state.
            return prob == 0 ? defaultProbability : prob;
        }
    }

    /// <summary>
    /// Writes each token that has a probability, strongest spam first, one "token probability" a line.
    /// </summary>
    public void Dump(string dumpFilepath)
    {
        if (!loaded)
            Load();

        lock (tokenHT.SyncRoot)
        {
            ArrayList items = new ArrayList(tokenHT.Values);
            items.Sort();
            using (StreamWriter sw = new StreamWriter(dumpFilepath))
                foreach (Token item in items)
                    if (item.probability != 0)
                        sw.WriteLine(item);
        }
    }

    /// <summary>
    /// Token.CompareTo orders by descending probability, so the sort puts the strongest first and
    /// the removal keeps the indexes 0..trimSize.
    /// </summary>
    private void SortAndTrim(ArrayList list, int trimSize)
    {
        list.Sort();
        for (int i = list.Count - 1; i > trimSize; i--)
            list.RemoveAt(i);
    }

    #region Static Helper Functions

    /// <summary>
    /// Calculates the probablity of a given token inside a message being spam.
    /// </summary>
    /// <param name="spamMatches">Number of spam messages matched with the token</param>
    /// <param name="spamCount">Total number of spam messages</param>
    /// <param name="goodMatches">Number of non-spam messages matched with the token</param>
    /// <param name="goodCount">Total number of non spam messages</param>
    /// <returns>Prob - A probability between 0.01 and 0.99</returns>
    public static float CalculateTokenSpamProbability(uint spamMatches, uint spamCount, uint goodMatches, uint goodCount)
    {
        // Requires at least one known spam message
        if (spamCount == 0)
            return 0.00F;

        // The guards keep each ratio in 0..1; both checks throw rather than clamp.
        if (spamMatches > spamCount)
            throw new Exception("Spam matches cannot exceed the total number of spam messages");

        if (goodMatches > goodCount)
            throw new Exception("Non-spam matches cannot exceed the total number of non-spam messages");

        float spamProb; // probability of finding this token in a spam message
        float goodProb; // probability of finding this token in a good message

        // Calculate the probability space of each
        spamProb = (float)spamMatches / (float)spamCount;
        goodProb = (float)goodMatches / (float)goodCount;

        // Result is clamped to 0.01..0.99 so later products never hit exactly 0 or 1. Example:
        // spam 50/100 and good 10/100 give 0.5/0.6 = 0.83. With zero matches on both sides the
        // division is 0/0 = NaN, which the Min/Max calls do not remove.
        return Math.Min(0.99F, Math.Max(0.01F, spamProb / (spamProb+goodProb)));
    }

    /// <summary>
    /// Calculates the probablity of a given token inside a message not being spam.
    /// </summary>
    /// <param name="spamMatches">Number of spam messages matched with the token</param>
    /// <param name="spamCount">Total number of spam messages</param>
    /// <param name="goodMatches">Number of non-spam messages matched with the token</param>
    /// <param name="goodCount">Total number of non spam messages</param>
    /// <returns></returns>
    public static float CalculateTokenGoodProbability(uint spamMatches, uint spamCount, uint goodMatches, uint goodCount)
    {
        // Requires at least one known non spam message
        if (goodCount == 0)
            return 0.00F;

        if (spamMatches > spamCount)
            throw new Exception("Spam matches cannot exceed the total number of spam messages");

        if (goodMatches > goodCount)
            throw new Exception("Non-spam matches cannot exceed the total number of non-spam messages");

        float spamProb; // probability of finding this token in a spam message
        float goodProb; // probablility of finding this token in a good message

        // Calculate the probablity space of each
        spamProb = (float)spamMatches / (float)spamCount;
        goodProb = (float)goodMatches / (float)goodCount;

        // Mirror of the spam formula; the two results sum to 1 before clamping.
        return Math.Min(0.99F, Math.Max(0.01F, goodProb / (goodProb+spamProb)));
    }

    /// <summary>
    /// Calculate the probability that a message is spam based on whether ot not it's contents match a given spam probability
    /// </summary>
    /// <param name="tokenProbabilities">Array of token probabilities</param>
    /// <returns>Probability that message is spam baed on the given token probablities - 0 to 1</returns>
    public static float CalculateSpamProbability(float[] tokenProbabilities)
    {
        // An empty list rates as 0, never spam.
        if (tokenProbabilities.Length == 0)
            return 0.00F;

        float numerator = tokenProbabilities[0];
        float denominator = 1-tokenProbabilities[0];

        for( int i = 1; i < tokenProbabilities.Length; i++)
        {
            numerator *= tokenProbabilities[i];
            denominator *= (1-tokenProbabilities[i]);
        }

        // Combined as p1..pn / (p1..pn + (1-p1)..(1-pn)). Example: 0.9 and 0.8 give 0.72 / (0.72 +
        // 0.02) = 0.97.
        return numerator / (numerator+denominator);
    }

    #endregion
}
}
