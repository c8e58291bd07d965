// Namespaces that files of this part import and that hold nothing yet.
namespace LorneLix.Data.DatabaseAccess.Interactions
{
}

namespace LorneLix.Data.DatabaseAccess.Extensions
{
}
