// Stand-in for the outside tracing library's trace levels: only the levels the viewlet asks for.
namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    public static class SLBTraceLevelProvider
    {
        public static string Err() => "Err";

        public static string Wrn() => "Wrn";

        public static string T1() => "T1";

        public static string T2() => "T2";
    }
}
