using System.Collections.Generic;

namespace TorteLixCatalog;

/// <summary>
/// Collector of distinct item codes, filled through MainWindow.AddDistinctCode.
/// </summary>
internal struct DistinctCodeCollector
{
    public List<string> codes;
}
