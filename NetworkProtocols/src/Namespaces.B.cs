// Namespaces the hub, welcome and conversation pages name in a using; what they held in the larger program is not part of this one.
namespace BXPCoreUtil
{
}

namespace TangoMetaShared
{
}

namespace Tango
{
}
