/*
 * Gives each numbered entry of a string table a getter that returns a fixed token naming it, built
 * from the class name, a dot and the entry's number. No getter reads state or takes input. The
 * calls can therefore be made in any order and any number of times, each yielding the same
 * interned string literal.
 */
namespace Localization
{
    /// <summary>
    /// The program's own strings, hidden from a reader of the sources. Each getter returns an opaque
    /// token that names its entry; the texts are not in the sources and are not decoded here.
    /// </summary>
    public static class EncodedStrings
    {
        /// <summary>
        /// The number follows the dot in decimal without padding. So GetString0 yields
        /// "EncodedStrings.0" and GetString16 yields "EncodedStrings.16", and a caller that needs
        /// the number can split the token at its last dot.
        /// </summary>
        public static string GetString0() => "EncodedStrings.0";
        public static string GetString16() => "EncodedStrings.16";
        public static string GetString17() => "EncodedStrings.17";
        public static string GetString18() => "EncodedStrings.18";
        public static string GetString32() => "EncodedStrings.32";
        public static string GetString38() => "EncodedStrings.38";
        public static string GetString39() => "EncodedStrings.39";
        public static string GetString40() => "EncodedStrings.40";
        /// <summary>
        /// Each token differs from every other one in this class, since no two getters share a
        /// number. The tokens are plain ASCII letters, digits and a dot, so ordinal comparison
        /// matches them exactly and they can serve as dictionary keys without clashes.
        /// </summary>
        public static string GetString51() => "EncodedStrings.51";
        public static string GetString52() => "EncodedStrings.52";
        public static string GetString53() => "EncodedStrings.53";
        public static string GetString58() => "EncodedStrings.58";
        public static string GetString59() => "EncodedStrings.59";
        public static string GetString63() => "EncodedStrings.63";
        public static string GetString64() => "EncodedStrings.64";
        public static string GetString65() => "EncodedStrings.65";
        public static string GetString66() => "EncodedStrings.66";
        public static string GetString67() => "EncodedStrings.67";
        public static string GetString68() => "EncodedStrings.68";
        public static string GetString69() => "EncodedStrings.69";
        public static string GetString72() => "EncodedStrings.72";
        public static string GetString73() => "EncodedStrings.73";
        public static string GetString74() => "EncodedStrings.74";
        public static string GetString75() => "EncodedStrings.75";
        public static string GetString76() => "EncodedStrings.76";
        public static string GetString77() => "EncodedStrings.77";
        public static string GetString78() => "EncodedStrings.78";
        public static string GetString79() => "EncodedStrings.79";
        public static string GetString80() => "EncodedStrings.80";
        public static string GetString81() => "EncodedStrings.81";
        public static string GetString82() => "EncodedStrings.82";
        public static string GetString83() => "EncodedStrings.83";
        public static string GetString84() => "EncodedStrings.84";
        public static string GetString85() => "EncodedStrings.85";
        public static string GetString86() => "EncodedStrings.86";
        public static string GetString87() => "EncodedStrings.87";
        public static string GetString88() => "EncodedStrings.88";
        public static string GetString89() => "EncodedStrings.89";
        public static string GetString90() => "EncodedStrings.90";
        public static string GetString91() => "EncodedStrings.91";
        public static string GetString92() => "EncodedStrings.92";
        public static string GetString93() => "EncodedStrings.93";
        public static string GetString94() => "EncodedStrings.94";
        public static string GetString95() => "EncodedStrings.95";
        public static string GetString96() => "EncodedStrings.96";
        public static string GetString97() => "EncodedStrings.97";
        public static string GetString98() => "EncodedStrings.98";
        public static string GetString99() => "EncodedStrings.99";
        /// <summary>
        /// Three-digit entries keep the same format, so token lengths vary: "EncodedStrings.101" is
        /// 18 characters against 16 for "EncodedStrings.0". Code that cuts tokens at a fixed
        /// position instead of at the dot would misread them.
        /// </summary>
        public static string GetString101() => "EncodedStrings.101";
        public static string GetString102() => "EncodedStrings.102";
        public static string GetString103() => "EncodedStrings.103";
        public static string GetString104() => "EncodedStrings.104";
        public static string GetString105() => "EncodedStrings.105";
        public static string GetString109() => "EncodedStrings.109";
        public static string GetString110() => "EncodedStrings.110";
        public static string GetString111() => "EncodedStrings.111";
        public static string GetString112() => "EncodedStrings.112";
        public static string GetString113() => "EncodedStrings.113";
        public static string GetString114() => "EncodedStrings.114";
        public static string GetString115() => "EncodedStrings.115";
        /// <summary>
        /// The token is a literal written apart from the method name, so renaming a getter leaves
        /// its token unchanged. The number in the name and the number in the literal must be kept
        /// in step, as every getter here does.
        /// </summary>
        public static string GetString157() => "EncodedStrings.157";
        public static string GetString158() => "EncodedStrings.158";
        public static string GetString159() => "EncodedStrings.159";
        public static string GetString160() => "EncodedStrings.160";
        public static string GetString161() => "EncodedStrings.161";
        public static string GetString162() => "EncodedStrings.162";
        public static string GetString163() => "EncodedStrings.163";
        public static string GetString164() => "EncodedStrings.164";
        public static string GetString165() => "EncodedStrings.165";
        public static string GetString166() => "EncodedStrings.166";
        public static string GetString167() => "EncodedStrings.167";
        public static string GetString168() => "EncodedStrings.168";
        public static string GetString169() => "EncodedStrings.169";
        public static string GetString170() => "EncodedStrings.170";
        public static string GetString171() => "EncodedStrings.171";
        public static string GetString172() => "EncodedStrings.172";
        public static string GetString173() => "EncodedStrings.173";
        public static string GetString174() => "EncodedStrings.174";
        public static string GetString175() => "EncodedStrings.175";
        public static string GetString176() => "EncodedStrings.176";
        public static string GetString177() => "EncodedStrings.177";
        public static string GetString178() => "EncodedStrings.178";
        public static string GetString179() => "EncodedStrings.179";
        /// <summary>
        /// Returns the same token on every call, never null or empty. Culture settings play no
        /// part, since nothing is formatted at run time.
        /// </summary>
        public static string GetString180() => "EncodedStrings.180";
    }
}
