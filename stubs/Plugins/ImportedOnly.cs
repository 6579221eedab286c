// Stand-in for outside namespaces the project imports but takes nothing from (Common.Json, in
// BookStore/BonusManager.cs). An empty namespace is not written into an assembly, so each holds
// one internal placeholder type; that is enough for another assembly's `using` to find it.
namespace Common.Json
{
    internal static class ImportedOnly { }
}
