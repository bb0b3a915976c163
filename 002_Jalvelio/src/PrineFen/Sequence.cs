/*
 * Plays a timed list of events for one acting character. The constructor wraps each EventData, and
 * Start sets the clock. Each Update advances the clock in milliseconds and moves due events into
 * firedEvents; the fired flag makes sure each event is added there at most once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen {
  public class Sequence {
    public List<SequenceEvent> events;
    public List<SequenceEvent> firedEvents;
    private float time;
    private int turn;
    public Character actionPerformer;
    public bool lastAttackHit;

    public Sequence(Character actionPerformer, SequenceData data) {
      events = new List<SequenceEvent>();
      firedEvents = new List<SequenceEvent>();
      foreach (EventData d in data.events) {
        events.Add(new SequenceEvent(d));
      }
      this.actionPerformer = actionPerformer;
    }

    public void Start() {
      time = 0;
    }

    /// <summary>
    /// A negative start time delays every event; with Start(500), an event at time 100 fires once
    /// more than 600 ms have elapsed.
    /// </summary>
    public void Start(float delay) {
      time = -delay;
    }

    public bool IsPlaying {
      get {
        bool b = false;
        foreach (SequenceEvent e in events) {
          // Playing means some event allowed by the current turn is still unprocessed; processed
          // is never set in this class.
          if (!e.processed && e.data.turn <= turn) {
            b = true;
          }
        }
        return b;
      }
    }

    public void AddEvent(SequenceEvent sequenceEvent, float delay) {
      events.Add(sequenceEvent);
      sequenceEvent.data.time = (int)(time + delay);
    }

    public void Update(GameTime gameTime, int turn) {
      float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
      time += elapsedTime;

      this.turn = turn;
      foreach (SequenceEvent e in events) {
        if (!e.fired && e.data.time < time && e.data.turn <= turn) {
          e.fired = true;
          firedEvents.Add(e);
        }
      }
    }
  }
}
