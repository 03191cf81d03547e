// Stand-in for the enumerations of the frame application's interface assembly (PWID): only the
// values that the add-in and the stand-in host use.
namespace PWID.Enumerations
{
    using System;

    public enum QuaneVelEnumUserinterfaceType { enmUserinterfaceType_Window, enmUserinterfaceType_InsertWnd, PROJECTVIEW }
    public enum QuaneVelEnumObjectTyp { enmObjectTyp_Addin }
    public enum QuaneVelEnumAddinTyp { enmAddinTyp_Device }
    public enum QuaneVelEnumMenuTyp { enmMenuTyp_Main }

    // Ascending: the view compares roles with >=.
    public enum QuaneVelEnumPluginUserLevel { ReadOnly, NormalUser, CriticalUser, Maintenance, Supervisor }

    public enum QuaneVelEnumProjectNodeTyp { DEVICE, PLUGIN }
    public enum QuaneVelEnumNodeOnlineState { NOT_CONNECTED, CONNECTED, CONNECTED_ONLINE }
    public enum QuaneVelEnumNodeChangeState { NotChanged, ChangedNotDownloaded }
    public enum QuaneVelEnumDeviceChangeState { NotChanged, DataChanged, UNKNOWN }
    public enum QuaneVelEnumDeviceUseCase { ChangeConfiguration }
    public enum QuaneVelEnumDiagnosisState { Ok, Maintenance, OutOfSpecification, FunctionCheck, Failure }

    [Flags]
    public enum QuaneVelEnumMessageTypes { OK = 0, YesNo = 1, Question = 0x10, Stop = 0x20 }
    public enum QuaneVelEnumMessageReturn { OK, Yes, No }
}
