namespace Zalrania.Player
{
	public static partial class Scenes
	{
		static void Deck() { }
	}
}
