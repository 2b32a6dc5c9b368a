/*
 * Declares the state and kind enumerations for the program. Each one numbers its members from zero
 * in declaration order, so reordering members changes any stored or compared integer values.
 */
using System.Runtime.CompilerServices;

namespace TalmeRix
{
    /// <summary>
    /// Idle is zero, so it is the value of an uninitialized field.
    /// </summary>
    public enum CPRState
    {
        Idle,
        CancelEvent,
        CCEventCompression,
        CCEventRelaxation,
        AREventInH,
        AREventExH,
        AREventReady,
        CCEventReady,
        CCTrainingEventReady,
        Complete,
        Debug
    }

    public enum CPROperationState
    {
        StandBy,
        ReservationRegisteration,
        VideoEducation,
        SelfTranining,
        Evaulation,
        Complete,
    }
    
    public enum CPRRunState
    {
        IdleState,
        CCState,
        ARState,
        CompleteState,
    }

    /// <summary>
    /// Shares member names with CPRState, but it is a separate type with different numbering:
    /// Compression is 1 here and CCEventCompression is 2 there.
    /// </summary>
    public enum CCState
    {
        Idle,
        Compression,
        Relaxation,
        InH,
        ExH,
        AREventReady,
        CCEventReady,
        Complete
    }

    public enum CPRInstructionState
    {
        StandBy, //대기
        PostureInstruction, //자세 알림
        CompressInstruction, //가슴압박 알림
        RelaxInstruction, //이완알림
        IntervalInstruction,
        CompleteInstruction,
        DoComplexPraticsInstruction, //복합 실습 진행 안내
    }

    /// <summary>
    /// None is zero, so an unset kind reads as None.
    /// </summary>
    public enum CPRExtDataKind
    {
        None,
        ChestCompression,
        Respiration,
    }

}
