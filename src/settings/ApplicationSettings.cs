namespace settings
{
	/// <summary>
	/// Application-wide settings of the bribes (paying to finish a repair now).
	/// </summary>
	public class ApplicationSettings
	{
		/// <summary>
		/// Bits of a bribe group: which mechs a repair bribe covers. Shown: the mech shown; Full:
		/// mechs still to repair in full; Partial: mechs whose repair is under way.
		/// </summary>
		public enum EBribeGroupMemberships
		{
			Shown,
			Full,
			Partial
		}
	}
}
