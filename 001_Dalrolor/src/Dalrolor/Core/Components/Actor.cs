/*
 * Holds an entity's condition, remaining seconds and health. It compares those three values with a
 * template component's to tell whether the entity differs from its template. Init and Reset do
 * nothing.
 */
using Dalrolor.Core.XNA;

namespace Dalrolor.Core.Components
{    
	public class Actor : Component
	{        
        private Condition condition;
        private float secondsRemaining;
        private int health;

	    public Actor() : base(0) 
	    {         
	        
	    }
	    
        public Condition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public float SecondsRemaining
        {
            get { return secondsRemaining; }
            set { secondsRemaining = value; }
        }

        public int Health
        {
            get { return health; }
            set { health = value; }
        }

		public override void Init()
		{
            
        }

		public override void Reset()
		{
            
        }
        
        /// <summary>
        /// The template must be an Actor, since the cast yields null otherwise and the first
        /// property read throws. A difference in any one of the three values makes the result true.
        /// </summary>
        public override bool IsDifferent(Entity entity, Component template)
        {
        	Actor actor = template as Actor;
        	
        	// Should save if any are different
        	bool isDifferent = Condition != actor.Condition || SecondsRemaining != actor.SecondsRemaining;
        	
            return isDifferent || Health != actor.Health;
        }
	}
}
