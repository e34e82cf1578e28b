// The sign-in system, the game-server state and the connection concern level each stand under two names
// in the files; both names are one type.
global using FAuthSystem = TangoMeta.AuthSystem;
global using eServerConnectionState = GameServerState;
global using EConcernLevel = MetaConcernLevel;

// Files name these namespaces in a using; what they held in the larger program is not part of this one.
namespace TangoMeta.MetaCommands.Restricted
{
}
