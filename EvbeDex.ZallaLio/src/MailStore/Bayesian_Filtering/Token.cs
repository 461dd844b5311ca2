namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
using System;

/// <summary>
/// Shared by the filter, which fills probability, and the updater, which fills the counts.
/// </summary>
public class Token : IComparable
{
    public string TokenHash
    {
        // Returns the token text itself; no hashing happens here.
        get { return token; }
    }

    public string token;
    public uint spamCount = 0;      // Total number of spam messages it's been in
    public uint hamCount = 0;       // Total number of good messages it's been in
    public uint newSpamCount = 0;   // Total number of new spam matches this update
    public uint newHamCount = 0;    // Total number of new good matches this update

    /// <summary>
    /// For entries built from the good list this already holds 1 - good probability.
    /// </summary>
    public float probability;   // the probability the token describes a spam message

    public Token(string token)
    {
        this.token = token;
    }

    public Token(string token, float probability)
    {
        this.token = token;
        this.probability = probability;
    }

    public override string ToString()
    {
        return String.Format("{0} {1}", token, probability);
    }

    /// <summary>
    /// Compares obj to this rather than this to obj, giving descending order by probability on
    /// Sort.
    /// </summary>
    public int CompareTo(object obj)
    {
        return ((Token)obj).probability.CompareTo(probability);
    }
}
}
