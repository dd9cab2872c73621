/*
 * Display change kinds: six view directions, three view layouts and a model on/off toggle, with
 * None as zero.
 */
namespace Talmero.App.Logic
{
    public enum DisplayStateChangeKind
    {
        None,
        ViewRight,
        ViewFront,
        ViewBack,
        ViewLeft,
        ViewBottom,
        ViewTop,
        SingleView,
        DualView,
        MultiView,
        ModelOnOff
    }
}
