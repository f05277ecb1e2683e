/*
 * Names of the rights that rank-to-rights mappings hold as strings.
 */
namespace world.alliance
{
    public class AllianceRight
    {
        public const string RIGHT_PROMOTE = "promote";
        public const string RIGHT_KICK = "kick";
        public const string RIGHT_INVITE = "invite";
        public const string RIGHT_ACCEPT = "accept";
        public const string RIGHT_MODIFY = "modify";
    }
}
