using System;

namespace OtomeBuilder
{
    /// <summary>
    /// A chapter of an imported episode. The episode loader takes no chapters from its table yet,
    /// so nothing fills it.
    /// </summary>
    [Serializable]
    public class ImportChapterMasterData
    {
    }
}
