/*
 * Command carrying a treatment move's type, mode and per-tooth moves, all set once in the
 * constructor.
 */
using System.Collections.Generic;
using Talmero.App;
using Talmero.App.Logic;

public class TreatmentMoveCommand : ViewCommandBase
{
    public TreatmentMoveMode MoveMode { get; private set; }

    public TreatmentMoveType MoveType { get; private set; }

    public List<ToothMoveInfo> ToothMoves { get; private set; }

    public TreatmentMoveCommand(TreatmentMoveType moveType, TreatmentMoveMode moveMode, List<ToothMoveInfo> toothMoveInfos)
    {
        MoveType = moveType;
        MoveMode = moveMode;
        // The caller's list reference is stored as is, so later changes to that list are visible
        // here.
        ToothMoves = toothMoveInfos;
    }
}
