using QFSW.QC;

namespace FireworksMania.Common
{
    /// <summary>
    /// Marks a console command parameter as a character definition id, for the CharacterSuggestor.
    /// </summary>
    public struct CharacterTag : IQcSuggestorTag { }
}
