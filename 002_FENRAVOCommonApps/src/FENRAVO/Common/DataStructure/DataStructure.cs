// DesktopBehaviorBase.cs imports this namespace; none of its types is used yet.
namespace FENRAVO.Common.DataStructure
{
}
