/*
 * Declares a parameterless callback that returns nothing.
 */
namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public delegate void FieldCollectionModifiedDelegate();
}
