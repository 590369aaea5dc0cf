/*
 * Exposes each user-facing message as a static property that looks up its text on every read.
 * Because of that, a culture change made through the shared Resource applies to the next read and
 * needs no reload. Resource is one ResourceImpl whose culture starts as the invariant one, and
 * GlobalClass.ChangeLanguage replaces that culture.
 */
using RadarUpdateTools;

namespace PriviNix.RadarUpdateTools.Multilanguage
{
    /// <summary>
    /// The tool's messages, read from StringResource.resx (Chinese) or its English beside it in the
    /// culture that GlobalClass.ChangeLanguage sets.
    /// </summary>
    public static class StringResource
    {
        /// <summary>
        /// Every property below and GlobalClass go through this one instance, so a single culture
        /// change reaches all messages.
        /// </summary>
        internal static readonly IResource Resource = new ResourceImpl();

        /// <summary>
        /// Each getter passes its own name as the resource key. A misspelt key still compiles, and
        /// ResourceManager.GetString then returns null instead of throwing. There are 32 such
        /// properties. LanguageTests checks that count and that each property has its own English
        /// and Chinese text, so a new message needs entries in both resource files and the count
        /// updated.
        /// </summary>
        public static string ErrorSuccessful { get { return Resource.GetString("ErrorSuccessful"); } }
        public static string ErrorWrong { get { return Resource.GetString("ErrorWrong"); } }
        public static string ErrorCurrent { get { return Resource.GetString("ErrorCurrent"); } }
        public static string ErrorDevice { get { return Resource.GetString("ErrorDevice"); } }
        public static string ErrorErase { get { return Resource.GetString("ErrorErase"); } }
        public static string ErrorWrite { get { return Resource.GetString("ErrorWrite"); } }
        public static string ErrorFormat { get { return Resource.GetString("ErrorFormat"); } }
        public static string Error { get { return Resource.GetString("Error"); } }
        public static string ErrorOther { get { return Resource.GetString("ErrorOther"); } }
        public static string ErrorConn { get { return Resource.GetString("ErrorConn"); } }
        public static string ErrorUpGrade { get { return Resource.GetString("ErrorUpGrade"); } }
        public static string ErrorReturn { get { return Resource.GetString("ErrorReturn"); } }
        public static string ErrorNormal { get { return Resource.GetString("ErrorNormal"); } }
        public static string FailedTopen { get { return Resource.GetString("FailedTopen"); } }
        public static string ErrorPassword { get { return Resource.GetString("ErrorPassword"); } }
        public static string ErrorFile { get { return Resource.GetString("ErrorFile"); } }
        public static string ErrorPath { get { return Resource.GetString("ErrorPath"); } }
        public static string ErrorSelect { get { return Resource.GetString("ErrorSelect"); } }
        public static string SearchRadar { get { return Resource.GetString("SearchRadar"); } }
        public static string StopSearchRadar { get { return Resource.GetString("StopSearchRadar"); } }
        public static string ErrorModel { get { return Resource.GetString("ErrorModel"); } }
        public static string ErrorTime { get { return Resource.GetString("ErrorTime"); } }
        public static string ErrorException { get { return Resource.GetString("ErrorException"); } }
        public static string ErrorFailed { get { return Resource.GetString("ErrorFailed"); } }
        public static string ErrorCode { get { return Resource.GetString("ErrorCode"); } }
        public static string ErrorExit { get { return Resource.GetString("ErrorExit"); } }
        public static string Exit { get { return Resource.GetString("Exit"); } }
        public static string ErrorGet { get { return Resource.GetString("ErrorGet"); } }
        public static string ErrorRead { get { return Resource.GetString("ErrorRead"); } }
        public static string ErrorMin { get { return Resource.GetString("ErrorMin"); } }
        public static string ErrorTool { get { return Resource.GetString("ErrorTool"); } }
        public static string ErrorType { get { return Resource.GetString("ErrorType"); } }
    }
}
