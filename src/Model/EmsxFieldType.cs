namespace Talrotro.EMSX.ControlPanel.Model
{
    /// <summary>
    /// A list of EMSX types.
    /// </summary>
    public enum EmsxFieldType
    {
        Bool,
        Double,
        Int32,
        Int64,
        String,
        Date,
        Time,
        Array,
        Complex,
        /// <summary>
        /// Unknown is last, so inserting a type before it renumbers it.
        /// </summary>
        Unknown
    }
}
