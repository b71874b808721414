namespace Gazelle.Clr
{
  public partial class AudioDeviceEnumerator
    : global::Gazette.ComponentModel.BindableBase
    , global::System.IDisposable
  {
    private unsafe global::Gazelle.Core.AudioDeviceEnumerator* _enumerator;
    private unsafe global::std.OpaqueBlock61Size64* _enumeratorOnPropertyChangedRegistrationToken;
    private unsafe global::std.OpaqueBlock67Size64* _enumeratorRenderDevicesOnCollectionChangedRegistrationToken;
    private unsafe global::std.OpaqueBlock67Size64* _enumeratorCaptureDevicesOnCollectionChangedRegistrationToken;
    private global::System.Collections.ObjectModel.ObservableCollection<global::Gazelle.Clr.AudioRenderDevice> _renderDevices;
    private global::System.Collections.ObjectModel.ObservableCollection<global::Gazelle.Clr.AudioCaptureDevice> _captureDevices;
    private global::Gazelle.Clr.AudioRenderDevice _defaultConsoleRenderDevice;
    private global::Gazelle.Clr.AudioRenderDevice _defaultMultimediaRenderDevice;
    private global::Gazelle.Clr.AudioRenderDevice _defaultCommunicationsRenderDevice;
    private global::Gazelle.Clr.AudioCaptureDevice _defaultConsoleCaptureDevice;
    private global::Gazelle.Clr.AudioCaptureDevice _defaultMultimediaCaptureDevice;
    private global::Gazelle.Clr.AudioCaptureDevice _defaultCommunicationsCaptureDevice;
    public global::System.Collections.ObjectModel.ObservableCollection<global::Gazelle.Clr.AudioRenderDevice> RenderDevices { get { return _renderDevices; } }
    public global::System.Collections.ObjectModel.ObservableCollection<global::Gazelle.Clr.AudioCaptureDevice> CaptureDevices { get { return _captureDevices; } }
    public global::Gazelle.Clr.AudioRenderDevice DefaultConsoleRenderDevice
    {
      get
      {
        return _defaultConsoleRenderDevice;
      }
      private set
      {
        // The name is cut after its last ':' so a qualified name still raises the plain property
        // name. This name has no colon, so it is used as written.
        const string fullName = "DefaultConsoleRenderDevice";
        string propertyName;
        int index = fullName.LastIndexOf(':');
        if (0 <= index)
        {
          propertyName = fullName.Substring(index + 1);
        }
        else
        {
          propertyName = fullName;
        }
        // SetProperty from BindableBase updates the field and notifies bindings under the given
        // name.
        SetProperty(ref _defaultConsoleRenderDevice, value, propertyName);
        global::System.GC.KeepAlive(this);
      }
    }
    public global::Gazelle.Clr.AudioRenderDevice DefaultMultimediaRenderDevice
    {
      get
      {
        return _defaultMultimediaRenderDevice;
      }
      private set
      {
        const string fullName = "DefaultMultimediaRenderDevice";
        string propertyName;
        int index = fullName.LastIndexOf(':');
        if (0 <= index)
        {
          propertyName = fullName.Substring(index + 1);
        }
        else
        {
          propertyName = fullName;
        }
        SetProperty(ref _defaultMultimediaRenderDevice, value, propertyName);
        global::System.GC.KeepAlive(this);
      }
    }
    public global::Gazelle.Clr.AudioRenderDevice DefaultCommunicationsRenderDevice
    {
      get
      {
        return _defaultCommunicationsRenderDevice;
      }
      private set
      {
        const string fullName = "DefaultCommunicationsRenderDevice";
        string propertyName;
        int index = fullName.LastIndexOf(':');
        if (0 <= index)
        {
          propertyName = fullName.Substring(index + 1);
        }
        else
        {
          propertyName = fullName;
        }
        SetProperty(ref _defaultCommunicationsRenderDevice, value, propertyName);
        global::System.GC.KeepAlive(this);
      }
    }
    public global::Gazelle.Clr.AudioCaptureDevice DefaultConsoleCaptureDevice
    {
      get
      {
        return _defaultConsoleCaptureDevice;
      }
      private set
      {
        const string fullName = "DefaultConsoleCaptureDevice";
        string propertyName;
        int index = fullName.LastIndexOf(':');
        if (0 <= index)
        {
          propertyName = fullName.Substring(index + 1);
        }
        else
        {
          propertyName = fullName;
        }
        SetProperty(ref _defaultConsoleCaptureDevice, value, propertyName);
        global::System.GC.KeepAlive(this);
      }
    }
    public global::Gazelle.Clr.AudioCaptureDevice DefaultMultimediaCaptureDevice
    {
      get
      {
        return _defaultMultimediaCaptureDevice;
      }
      private set
      {
        const string fullName = "DefaultMultimediaCaptureDevice";
        string propertyName;
        int index = fullName.LastIndexOf(':');
        if (0 <= index)
        {
          propertyName = fullName.Substring(index + 1);
        }
        else
        {
          propertyName = fullName;
        }
        SetProperty(ref _defaultMultimediaCaptureDevice, value, propertyName);
        global::System.GC.KeepAlive(this);
      }
    }
    public global::Gazelle.Clr.AudioCaptureDevice DefaultCommunicationsCaptureDevice
    {
      get
      {
        return _defaultCommunicationsCaptureDevice;
      }
      private set
      {
        const string fullName = "DefaultCommunicationsCaptureDevice";
        string propertyName;
        int index = fullName.LastIndexOf(':');
        if (0 <= index)
        {
          propertyName = fullName.Substring(index + 1);
        }
        else
        {
          propertyName = fullName;
        }
        SetProperty(ref _defaultCommunicationsCaptureDevice, value, propertyName);
        global::System.GC.KeepAlive(this);
      }
    }
    private void Destroy()
    {
      ReleaseNative();
    }
    /// <summary>
    /// Raw pointer to the native enumerator; it is valid only until disposal releases it.
    /// </summary>
    private unsafe global::Gazelle.Core.AudioDeviceEnumerator* Enumerator { get { return _enumerator; } }
    [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      // Explicit disposal and finalization both end in ReleaseNative; only the explicit path goes
      // through Destroy.
      if (disposing)
      {
        Destroy();
      }
      else
      {
        ReleaseNative();
      }
    }
    public sealed override void Dispose()
    {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
      global::System.GC.KeepAlive(this);
    }
  }
}
