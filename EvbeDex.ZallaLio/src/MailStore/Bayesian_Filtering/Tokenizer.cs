namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;

/// <summary>
/// Summary description for Tokenizer.
/// </summary>
public class Tokenizer
{
    // Event delegates
    public event NewTokensDelegate newTokensEvent
    {
        // Synchronized accessors lock the instance so adds and removes from several threads do not
        // lose handlers.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { newTokenDelegate += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { newTokenDelegate -= value; }
    }

    public event FolderAnalysisProgressDelegate folderProgressEvent
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { folderAnalysisProgressDelegate += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { folderAnalysisProgressDelegate -= value; }
    }

    private NewTokensDelegate newTokenDelegate = null;
    private FolderAnalysisProgressDelegate folderAnalysisProgressDelegate = null;

    // A hashtable containing the tokens in the file
    // This eliminates duplicates
    private Hashtable tokenHash = new Hashtable();

    /// <summary>
    /// Constructor
    /// </summary>
    public Tokenizer()
    {
    }

    /// <summary>
    /// Analyze all the files in the given folder
    /// </summary>
    /// <param name="folderPath">folder path</param>
    public void AnalyzeFolder(string folderPath)
    {
        // Create a string array of the files in the folder
        // We'll only accept message files.
        string[] files = Directory.GetFiles(folderPath, "*.eml");

        // The first call passes 0 done to announce the total before any file is read.
        if (folderAnalysisProgressDelegate != null)
            folderAnalysisProgressDelegate(files.Length, 0);

        // Loop thru the files getting tokenizing each file
        for (int i=0; i<files.Length; i++)
        {
            AnalyzeFile(files[i]);

            if (folderAnalysisProgressDelegate != null)
                folderAnalysisProgressDelegate(files.Length, i+1);
        }
    }

    /// <summary>
    /// Analyze one file. This function will analyze one file.
    /// </summary>
    /// <param name="filePath">file path.</param>
    public void AnalyzeFile(string filePath)
    {
        // Tokens are lower-cased before the duplicate check, so "Free" and "free" count as one.
        string line;
        string lower;
        string[] tokens;

        bool return_path = false;
        // At most about 30 KB of each file is read; the count adds 2 per line for the line break,
        // whatever the actual break was.
        const int MAX_CHARACTERS = 30 * 1024;
        int readCount = 0;

        // Clear the temp hashtab
        tokenHash.Clear();
        using (StreamReader sr = new StreamReader(filePath))
        {
            // Read the header
            while ((line=sr.ReadLine()) != null)
            {
                readCount += line.Length + 2;
                // The limit is shared by header and body, and a long header can leave nothing of
                // the body.
                if(readCount > MAX_CHARACTERS)
                    break;

                // Check for empty line
                if (line.Trim().Length==0)
                    break;

                lower = line.ToLower();

                // Check the return path mode
                if (lower.StartsWith("return-path:") ||
                    lower.StartsWith("received:") ||
                    lower.StartsWith("x-rcpt-to"))
                {
                    // Return-Path, Received and X-Rcpt-To lines and their indented continuation
                    // lines are skipped so routing data does not become tokens.
                    return_path = true;
                    continue;
                }

                // Check to see if we are in return path mode and if the text follows a return
                // If not then just stop to clear the bit
                if ( return_path && ( line[0] == ' ' || line[0] == '\t' ) )
                    continue;

                // If it got this far the return path is false
                return_path = false;

                // Analyze the header line
                tokens = AnalyzeLine(ref line);
                for( int i = 0; i < tokens.Length; i++ )
                {
                    tokens[i] = tokens[i].ToLower();
                    if ( !tokenHash.Contains(tokens[i]) )
                    {
                        // Add an empty data element so we can test for existence
                        tokenHash.Add( tokens[i], 0 );

                        // Add the token to the TokenHash list
                        // Raise the new token event
                        if ( newTokenDelegate != null )
                            newTokenDelegate(tokens[i]);
                    }
                }
            }

            // Read the rest of the file
            while ((line=sr.ReadLine()) != null)
            {
                readCount += line.Length + 2;
                if(readCount > MAX_CHARACTERS)
                    break;

                tokens = AnalyzeLine(ref line);
                for( int i = 0; i < tokens.Length; i++ )
                {
                    tokens[i] = tokens[i].ToLower();
                    if ( !tokenHash.Contains(tokens[i]) )
                    {
                        // Add an empty data element so we can test for existence
                        tokenHash.Add( tokens[i], 0 );

                        // Add the token to the TokenHash list
                        // Raise the new token event
                        if ( newTokenDelegate != null )
                            newTokenDelegate(tokens[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Analyze a line and parse out tokens
    /// </summary>
    /// <param name="line">line to analyze</param>
    /// <returns>String array of tokens</returns>
    public static string[] AnalyzeLine(ref string line)
    {
        // Token characters are 1-9, A-Z, a-z and $ ' -. The digit 0 is not among them and splits
        // tokens. Kept tokens are 3 to 29 characters long; for example "free-offer!!" gives
        // "free-offer".
        ArrayList tokenArray = new ArrayList();

        int c = 0;
        tokenArray.Clear();

        int first = 0;
        int token_length;
        int i;
        for(i=0; i<line.Length; i++)
        {
            c = (int) line[i];

            // Test for token character (ASCII value fom 49-57, 65-90, 97-122, 36 "$", 39 "'", 45 "-")
            if ( ( c >= 49 && c <= 57 ) ||                  // 1 - 9
                 ( c >= 65 && c <= 90 ) ||                  // A - Z
                 ( c >= 97 && c <= 122 ) ||                 // a - z
                 c == 36 || c == 39 || c == 45 )            // $ ' -
            {
                // Token character
                continue;
            }
            else
            {
                // String boundary
                token_length = i-first;
                // Runs of separators give lengths of 0, which this test drops.
                if (token_length > 2 && token_length < 30 )
                    tokenArray.Add(line.Substring(first, token_length));

                // Set the next index
                first = i+1;
            }
        }

        // Take care of the boundary at the end of the line
        token_length = i-first;
        // The last run has no separator after it, so it is checked once the loop ends.
        if (token_length > 2 && token_length < 30 )
            tokenArray.Add(line.Substring(first));

        return (string[]) tokenArray.ToArray(typeof(string));
    }
}
}
