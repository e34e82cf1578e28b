// Files name these namespaces in a using; what they held in the larger program is not part of this one.
namespace Galdatro.Core
{
}
