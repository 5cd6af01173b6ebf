// Stand-in for the DevExpress.XtraCharts namespace, which no package registry serves.
// SetupHooks.cs only imports the namespace and uses none of its types,
// so an empty namespace is all that it needs.
namespace DevExpress.XtraCharts
{
}
