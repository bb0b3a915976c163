namespace PrineFen
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.GamerServices;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Storage;
	using ValsaRel;
	
	
	/// <summary>
	/// Stage
	/// </summary>
	public class Stage
	{
		
		/// <summary>
		/// Stage's data
		/// </summary>
		public StageData data;
		
		
		/// <summary>
		/// Stage's state
		/// </summary>
		public StageState state;
		
		
		/// <summary>
		/// Stage's level, may be set by the user at
		/// Campaign Start
		/// </summary>
		public int level;
		
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="data">Stage's data</param>
		public Stage(StageData data)
		{
			// A new stage keeps the given data and starts Inactive. level keeps its default of 0
			// until set elsewhere.
			this.data = data;
			state = StageState.Inactive;
		}
	}
}
