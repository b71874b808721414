/*
 * Base for channels: it holds the selected target, input file name and status, and calls the
 * abstract hooks only when a value actually changes. Logic sets Status, and subclasses react in
 * OnStatusChanged, OnTargetChanged and OnInputFileNameChanged.
 */
using Gazette.ComponentModel;

namespace Draridex.Framework
{
  public abstract class Channel : BindableBase
  {
    private LogicStatus _status;

    private ChannelTarget _target;

    private bool _isTargetNone;

    private string _inputFileName;

    public ChannelType Type { get; }

    public string Name { get; }

    public bool IsOptional { get; }

    public LogicStatus Status
    {
      get => _status;
      // Only code in this assembly, such as Logic, can change the status.
      internal set
      {
        var oldValue = Status;
        if (SetProperty(ref _status, value, nameof(Status)))
        {
          OnStatusChanged(oldValue, Status);
        }
      }
    }

    public ChannelTarget Target
    {
      get => _target;
      set
      {
        var oldValue = Target;
        if (SetProperty(ref _target, value, nameof(Target)))
        {
          // IsTargetNone is updated before the hook runs, so OnTargetChanged sees a value that
          // matches the new target.
          IsTargetNone = Target is NoneChannelTarget;
          OnTargetChanged(oldValue, Target);
        }
      }
    }

    public bool IsTargetNone
    {
      get => _isTargetNone;
      private set => SetProperty(ref _isTargetNone, value, nameof(IsTargetNone));
    }

    public string InputFileName
    {
      get => _inputFileName;
      set
      {
        var oldValue = InputFileName;
        if (SetProperty(ref _inputFileName, value, nameof(InputFileName)))
        {
          OnInputFileNameChanged(oldValue, InputFileName);
        }
      }
    }

    protected abstract void OnStatusChanged(LogicStatus oldStatus, LogicStatus newStatus);

    protected abstract void OnTargetChanged(ChannelTarget oldTarget, ChannelTarget newTarget);

    protected abstract void OnInputFileNameChanged(string oldInputFileName, string newInputFileName);

    /// <summary>
    /// Default rule: only optional channels may take NoneChannelTarget, and subclasses widen it.
    /// </summary>
    public virtual bool IsTargetSupported(ChannelTarget target)
    {
      return IsOptional && target is NoneChannelTarget;
    }

    protected Channel(ChannelType type, string name, bool isOptional)
    {
      Type = type;
      Name = name;
      IsOptional = isOptional;
    }
  }
}
