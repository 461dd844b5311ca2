namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
using System;
using EvbeDex.Common;

/// <summary>
/// Summary description for SpamChecker.
/// </summary>
public class SpamChecker
{
    // Most significant words event handler delegate which will accept a string
    public MostSignificantWordsDelegate mostSignificantWordsEvent = null;

    // local instance of the filter
    private BayesianFilter filter = null;

    /// <summary>
    /// Path of the single message file rated by GetSpamProbability; it is read again on every call.
    /// </summary>
    private string emailFilePath = "";

    // most probabilities array, 15 possible elements allowed.
    // First dimension is deviation from a neutral 50-50
    // Second dimension is the spam probability
    private double[,] probabilities = new double[15,2];
    /// <summary>
    /// Parallel to the probabilities array: slot i holds the token whose probability sits in
    /// probabilities[i,1], filled only while a listener is attached.
    /// </summary>
    private string[] mostSignificantTokens = new string[15] ;

    public SpamChecker( string emailFilePath, BayesianFilter filter )
    {
        this.emailFilePath = emailFilePath;
        this.filter = filter;

        // Zero out the probability values
        for ( int i = 0; i < 15; i++ )
        {
            probabilities[i,0] = 0;
            probabilities[i,1] = 0;
        }
    }

    /// <summary>
    /// Slots fill in order and only the filled ones are rated, so a message with fewer than 15
    /// distinct tokens is rated on the tokens it has.
    /// </summary>
    public float GetSpamProbability()
    {
        Tokenizer tokenizer = new Tokenizer();
        tokenizer.newTokensEvent += new NewTokensDelegate(tokenizer_newTokensEvent);
        tokenizer.AnalyzeFile( emailFilePath );

        int filled = 0;
        while ( filled < 15 && probabilities[filled,0] > 0 )
            filled++;

        float[] mostSignificantProbs = new float[filled];
        for ( int i = 0; i < filled; i++ )
            mostSignificantProbs[i] = (float)probabilities[i,1];

        // Raise the event - allowing the event handler to track the
        // probabilities that were used to calculate spam probability.
        if ( mostSignificantWordsEvent != null )
            mostSignificantWordsEvent(mostSignificantTokens, mostSignificantProbs);

        // Calculate probability using the significant list
        return BayesianFilter.CalculateSpamProbability( mostSignificantProbs );
    }

    /// <summary>
    /// Each token overwrites the weakest slot (the first empty one while any is left) if its
    /// deviation beats it.
    /// </summary>
    private void tokenizer_newTokensEvent(string token)
    {
        // Determine the token probability
        double prob = filter.GetSpamProbability(token);

        // Determine the difference from the neutral number 50
        double deviation = Math.Abs(prob-0.5);

        // Check the array for slot to insert word token and probablity
        int i = 0;
        for ( int j = 1; j < 15; j++ )
            if ( probabilities[j,0] < probabilities[i,0] )
                i = j;

        // If the deviation is higher than the current deviation
        if ( deviation > probabilities[i,0] )
        {
            // Overwrite the slot
            probabilities[i,0] = deviation;
            // prob is the looked-up value, so unknown tokens arrive as 0.40 with deviation
            // 0.10.
            probabilities[i,1] = prob;

            // Check to see if the most significant words event is assigned
            if ( mostSignificantWordsEvent != null )
                // Set the string
                mostSignificantTokens[i] = token;
        }
    }
}
}
