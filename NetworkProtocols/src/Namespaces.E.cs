// Namespaces the store, quest and reward files name in a using; what they held in the larger program is not part of this one.
namespace BXP.Util
{
}

namespace TangoAsServiceApi.protodef
{
}

namespace TangoTiles
{
}

namespace TangoMeta.DataBinding
{
}

namespace Tango.Shared.Ext
{
}

namespace UnityEngine.Events
{
}
