// Stand-in: MonoGame has no Microsoft.Xna.Framework.GamerServices, .Net or .Storage (XNA 4.0 only).
// The game imports them in `using` lines but uses nothing from them, so they are declared empty here.
namespace Microsoft.Xna.Framework.GamerServices { }
namespace Microsoft.Xna.Framework.Net { }
namespace Microsoft.Xna.Framework.Storage { }
