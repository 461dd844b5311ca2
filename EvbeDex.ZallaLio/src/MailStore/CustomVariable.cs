namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// The Custom Variable MimeReader utility class
    /// </summary>
    public class CustomVariable
    {
        /// <summary>
        /// the variable name
        /// </summary>
        public string name = "";
        /// <summary>
        /// the variable value
        /// </summary>
        public string val = "";

        /// <summary>
        /// Creates a new CustomVariable object with the specified values
        /// </summary>
        /// <param name="name">The variable name</param>
        /// <param name="val">The variable value</param>
        public CustomVariable(string name, string val)
        {
            // Values are stored as given, with no trimming or checks.
            this.name = name;
            this.val = val;
        }
    }
}
