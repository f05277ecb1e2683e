/*
 * Waits for the combatTimerExpired tutorial sequence to finish, which its OnComplete callback
 * signals. The next update then goes to Victory when the result is hidden, or to Complete with the
 * stored win flags otherwise.
 */
using rendering;
using settings;
using UnityEngine;
using utils;
using world;
using world.ui;

namespace combat.phase
{
  public class TimerExpired : Phase
  {
    // ----- Variables -----

    private bool m_win = false;
    private bool m_totalWin = false;
    private bool m_done = false;
    private bool m_hidden = false;

    // ----- Methods -----

    /// <summary>
    /// Constructor.
    /// </summary>
    public TimerExpired( bool win, bool totalWin, bool hidden )
    {
      m_win = win;
      m_totalWin = totalWin;
      m_hidden = hidden;
    }

    public override void init()
    {
      base.init();

      TutorialSequences.SequenceTemplate battleSequence =
        TutorialSequences.getSequence( "combatTimerExpired" );
      // This requires the sequence to exist; execute(-1) returns the executer whose completion
      // ends this phase.
      tutorial.TutorialExecuter exec =  battleSequence.execute( -1 );
      exec.OnComplete = onTutorialComplete;
    }

    public override void update( float time, CombatInstance instance )
    {
      base.update( time, instance );

      // The phase stays here, doing nothing, until the sequence completes.
      if ( m_done )
      {
        if ( m_hidden )
        {
          instance.setPhase( new combat.phase.Victory( null ) );
        }
        else
        {
          instance.setPhase( new combat.phase.Complete( m_win, m_totalWin ) );
        }
      }
    }

    private void onTutorialComplete()
    {
      m_done = true;
    }
  }
}
