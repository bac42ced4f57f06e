namespace RegistryPlus.NAACCRLayout
{
    /// <summary>
    /// An item of a NAACCR layout, as EditsEngine.NAACCRDictionary holds it.
    /// </summary>
    public class NAACCRDictionaryItem
    {
    }
}
