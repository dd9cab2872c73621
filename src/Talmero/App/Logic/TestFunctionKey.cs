/*
 * Each Prev value is even, and its matching Next is one higher.
 */
namespace Talmero.App.Logic {
    public enum TestFunctionKey {
        PrevStep = 0,
        NextStep = 1,
        PrevStage = 2,
        NextStage = 3,
        PrevPlan = 4,
        NextPlan = 5,
    }
}
