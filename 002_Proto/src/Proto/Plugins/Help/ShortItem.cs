namespace Proto.Plugins.Help
{
    /// <summary>
    /// Represents single shortcut/command help entry.
    /// </summary>
    public class ShortItem
    {
        /// <summary>
        /// Gets or sets a shortcut description.
        /// </summary>
        /// <value>The description.</value>
        public string Shortcut { get; set; }

        ///<summary>
        /// Gets or sets a description of the command associated with given shorcut.
        /// </summary>
        public string Function { get; set; }
    }
}
