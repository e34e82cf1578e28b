// Namespaces a using names in the play and collection pages; what they held in the larger program is not part of this one.
namespace FutileParticle
{
}

namespace UnityPropertyAndTrigger
{
}

namespace TangoFramework
{
}

namespace TangoAsset
{
}
