/*
 * Declares callback signatures: a file count with a completed count, parallel arrays of words and
 * float probabilities, one string token, and a parameterless completion signal.
 */
namespace EvbeDex.ZallaLio.MailStore.Bayesian_Filtering
{
	public delegate void FolderAnalysisProgressDelegate(int fileCount, int filesCompleted);

	public delegate void MostSignificantWordsDelegate(string[] significantWords, float[] probabilities);

	public delegate void NewTokensDelegate(string token);

	public delegate void UpdateCompletionDelegate();
}
