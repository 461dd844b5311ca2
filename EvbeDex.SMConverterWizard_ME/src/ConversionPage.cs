/*
 * Numbers the wizard's pages; each value is also an index into the form's page-control array.
 */
namespace EvbeDex.SMConverterWizard_ME
{
	public enum ConversionPage : int
	{
		LicenseAgreement = 0,
		Welcome = 1,
		CompetitorSettings = 2,
		SmarterMailSettings = 3,
		PostOfficeSelection = 4,
		DomainSelection = 5,
		Confirmation = 6,
		Conversion = 7,
	}
}
