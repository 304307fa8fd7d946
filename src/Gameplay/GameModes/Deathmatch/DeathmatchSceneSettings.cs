/*
 * An empty SceneSettings subclass; all of its data and behaviour comes from the base class.
 */
namespace Derby.Gameplay.GameModes.Deathmatch
{
	using AlvoLor.World;

	public class DeathmatchSceneSettings: SceneSettings
	{
	}
}
