/*
 * Entry point: runs the game loop and disposes the game when it returns.
 */
namespace LudumDareTest2
{
	static class Program
	{
		static void Main( string[] args )
		{
			using ( Game1 game = new Game1() )
			{
				game.Run();
			}
		}
	}
}
