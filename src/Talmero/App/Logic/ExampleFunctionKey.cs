/*
 * Numbers nine example inputs from zero: five keys, three mouse entries, then exit.
 */
namespace Talmero.App.Logic {
    public enum ExampleFunctionKey {
        ExampleKey1 = 0,
        ExampleKey2 = 1,
        ExampleKey3 = 2,
        ExampleKey4 = 3,
        ExampleKey5 = 4,
        ExampleMouse1 = 5,
        ExampleMouse2 = 6,
        ExampleMouse3 = 7,
        ExampleExit = 8,
    }
}
