/*
 * Moves a float linearly toward a new target over transitionTime, one step per Update call.
 * Assigning Value starts a transition from the current value, while Set jumps straight to the
 * value with no animation.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace PrineFen {
    public class Transition {
	private float val;
	public float Value {
	    get {
	        return val;
	    }
	    set {
	        targetVal = value;
	        oldVal    = val;
	        transitionProgress = 0.0f;
	    }
        }
	private float transitionProgress;
	public TimeSpan transitionTime;
	private float oldVal;
	private float targetVal;

	public Transition(float value) {
	    this.val = value;
	    this.oldVal = this.val;
	    this.targetVal = this.val;
	    transitionProgress = 1.0f;
	    transitionTime = TimeSpan.FromSeconds(0.25f);
        }

        public void Update(GameTime gameTime) {
	    if (transitionProgress == 1.0f) {
	        return;
	    }
	    float elapsedTimeMilliseconds = (float)(gameTime.ElapsedGameTime.TotalMilliseconds);
	    // Progress grows by elapsed time divided by transitionTime and is capped at 1; with the
	    // default 0.25 s and 16.7 ms frames it finishes in about 15 updates.
	    transitionProgress = 
            Math.Min(transitionProgress + elapsedTimeMilliseconds / (float)transitionTime.TotalMilliseconds, 1.0f);
	    if (transitionProgress == 1.0f) {
	        val = targetVal;
	    }
	    val = oldVal + (float)((targetVal - oldVal) * Math.Pow(transitionProgress, 1.0f));
        }
	
	public void Set(float value)
	{
	    targetVal = value;
	    oldVal = value;
	    transitionProgress = 1.0f;
	    val = value;
        }
    }
    
}
