/*
 * Declares a key enum whose only member, Empty, has value zero.
 */
namespace Talmero.App.Logic {
    public enum EmptyFunctionKey {
        Empty = 0,
    }
}
