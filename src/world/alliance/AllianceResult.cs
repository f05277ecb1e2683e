/*
 * Outcome of an alliance request: Error 0 means success, and the alliance and member directory are
 * null until set.
 */
namespace world.alliance
{
    public class AllianceResult
    {
        public AllianceResult()
        {
            Error = 0;
            Alliance = null;
            Members = null;
        }

        public AllianceResult(int error)
        {
            Error = error;
            Alliance = null;
            Members = null;
        }

        public int Error { get; set; }
        public Alliance Alliance { get; set; }
        public MemberDirectory Members { get; set; }

        public bool isOK()
        {
            return Error == 0;
        }
    }
}
