/*
 * Declares callback signatures for completion, status updates, and errors reported as a name, a
 * message and details.
 */
namespace EvbeDex.SMConverterWizard_ME
{
	public delegate void CompletionDelegate(object sender);

	public delegate void ErrorDelegate(string name, string errorMessage, string errorDetails);

	public delegate void StatusUpdateDelegate(object sender, StatusUpdateEventArgs args);
}
