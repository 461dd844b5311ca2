namespace MailEnableHook
{
	/// <summary>
	/// A domain served by a post office (a row of DOMAIN.TAB).
	/// </summary>
	public class Domain
	{
		public string name = "";

		public Domain(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return this.name;
		}
	}
}
