namespace combat.phase
{
  /// <summary>
  /// This Complete finishes as soon as its fade starts and does not wait for the fade to end.
  /// </summary>
  public class HiddenComplete : Complete
  {
    // ----- Variables -----

    private bool m_done = false;

    // ----- Methods -----

    /// <summary>
    /// Constructor.
    /// </summary>
    public HiddenComplete( bool win, bool totalWin ) : base( win,totalWin )
    {
      m_done = false;

      // This fixes a bug with randomly spawning in globers even after
      // the tutorial is over.
      meta.SessionStatus.CommandShipLevel = 1;
    }

    protected override void startFade()
    {
      // Complete.update() is always called after fadeOut() has started.
      m_done = true;
    }

    /// <summary>
    /// This is false until startFade has run.
    /// </summary>
    protected override bool done()
    {
      return m_done;
    }
  }
}
