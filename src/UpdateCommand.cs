/*
 * Describes an update action as one of five UpdateCommandType values. Instances are created only
 * through static factories, since the constructor is private. Several factories with different
 * names produce the same type, and every instance reports that it is not logged.
 */
using Talmero.App;


public class UpdateCommand : ICommand
{
    public enum UpdateCommandType
    {
        CheckUpdate,
        DownloadUpdate,
        CancelDownload,
        StartUpdate,
        CancelUpdate,
    }

    /// <summary>
    /// Set once in the constructor and never changed afterwards.
    /// </summary>
    public UpdateCommandType CommandType { get; private set; }

    /// <summary>
    /// CheckUpdateCommand and the next four factories all produce CheckUpdate, so callers cannot
    /// tell them apart from the result.
    /// </summary>
    public static UpdateCommand CheckUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CheckUpdate);
    }

    public static UpdateCommand QueryUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CheckUpdate);
    }

    public static UpdateCommand VerifyUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CheckUpdate);
    }

    public static UpdateCommand CheckForUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CheckUpdate);
    }

    public static UpdateCommand ProbeUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CheckUpdate);
    }

    /// <summary>
    /// This factory and the next three produce DownloadUpdate.
    /// </summary>
    public static UpdateCommand RetrieveUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.DownloadUpdate);
    }

    public static UpdateCommand StartDownloadCommand()
    {
        return new UpdateCommand(UpdateCommandType.DownloadUpdate);
    }

    public static UpdateCommand DownloadUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.DownloadUpdate);
    }

    public static UpdateCommand FetchUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.DownloadUpdate);
    }

    /// <summary>
    /// This factory and the next three produce StartUpdate.
    /// </summary>
    public static UpdateCommand LaunchUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.StartUpdate);
    }

    public static UpdateCommand BeginUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.StartUpdate);
    }

    public static UpdateCommand ApplyUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.StartUpdate);
    }

    public static UpdateCommand StartUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.StartUpdate);
    }

    /// <summary>
    /// Stop, Cancel and Abort here all produce CancelUpdate, not CancelDownload.
    /// </summary>
    public static UpdateCommand StopUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CancelUpdate);
    }

    public static UpdateCommand CancelUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CancelUpdate);
    }

    public static UpdateCommand AbortUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CancelUpdate);
    }

    /// <summary>
    /// Only this factory and CancelDownloadCommand produce CancelDownload.
    /// </summary>
    public static UpdateCommand AbortDownloadCommand()
    {
        return new UpdateCommand(UpdateCommandType.CancelDownload);
    }

    public static UpdateCommand CancelDownloadCommand()
    {
        return new UpdateCommand(UpdateCommandType.CancelDownload);
    }

    /// <summary>
    /// Although its name mentions a pending update, this produces CancelUpdate, the same as
    /// StopUpdateCommand.
    /// </summary>
    public static UpdateCommand CancelPendingUpdateCommand()
    {
        return new UpdateCommand(UpdateCommandType.CancelUpdate);
    }

    /// <summary>
    /// Each factory call builds a new instance; none is cached or shared.
    /// </summary>
    private UpdateCommand(UpdateCommandType commandType)
    {
        CommandType = commandType;
    }
    /// <summary>
    /// Always false, whatever the CommandType.
    /// </summary>
    public bool Logging => false;

    /// <summary>
    /// Fixed string-table text, the same for every command type.
    /// </summary>
    public string Log => StringTables.StringTable.GetString30();
}
