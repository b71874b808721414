/*
 * Presents a native device enumerator to bindable code: the render and capture device lists as
 * ObservableCollections, and three default render and three default capture devices (console,
 * multimedia, communications) as change-notifying properties. The default-device setters are
 * private, so outside code can't replace them, and each goes through SetProperty so bindings learn
 * of the change. The native enumerator and its registration tokens are held as raw pointers, and
 * both disposal paths end in the same ReleaseNative call.
 */
namespace Gazelle.Clr
{
  public partial class AudioDeviceEnumerator
    : global::Gazette.ComponentModel.BindableBase
    , global::System.IDisposable
  {
    /// <summary>
    /// Raw pointer: the garbage collector neither tracks nor frees what it points at.
    /// </summary>
    private unsafe global::Gazelle.Core.AudioDeviceEnumerator* _enumerator;
    private unsafe global::std.PropertyChangedRegistrationToken* _enumeratorOnPropertyChangedRegistrationToken;
    /// <summary>
    /// Render and capture each have their own collection-changed token, kept apart from the
    /// enumerator's property-changed token.
    /// </summary>
    private unsafe global::std.CollectionChangedRegistrationToken* _enumeratorRenderDevicesOnCollectionChangedRegistrationToken;
    private unsafe global::std.CollectionChangedRegistrationToken* _enumeratorCaptureDevicesOnCollectionChangedRegistrationToken;
    /// <summary>
    /// The public properties hand out these instances directly, so callers observe and can modify
    /// the same collections.
    /// </summary>
    private global::System.Collections.ObjectModel.ObservableCollection<global::Gazelle.Clr.AudioRenderDevice> _renderDevices;
    private global::System.Collections.ObjectModel.ObservableCollection<global::Gazelle.Clr.AudioCaptureDevice> _captureDevices;
    /// <summary>
    /// These start as null, so readers must handle a missing default.
    /// </summary>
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
        // SetProperty from BindableBase updates the field and notifies bindings under the
        // property's name.
        SetProperty(ref _defaultConsoleRenderDevice, value);
        // Keeps the instance reachable until SetProperty has returned, so it can't be collected
        // mid-notification.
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
        SetProperty(ref _defaultMultimediaRenderDevice, value);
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
        SetProperty(ref _defaultCommunicationsRenderDevice, value);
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
        SetProperty(ref _defaultConsoleCaptureDevice, value);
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
        SetProperty(ref _defaultMultimediaCaptureDevice, value);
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
        SetProperty(ref _defaultCommunicationsCaptureDevice, value);
        global::System.GC.KeepAlive(this);
      }
    }
    private void Destroy()
    {
      ReleaseNative();
    }
    /// <summary>
    /// Private, unlike AudioDevice.Device, so code outside this class cannot reach the native
    /// enumerator through it.
    /// </summary>
    private unsafe global::Gazelle.Core.AudioDeviceEnumerator* Enumerator { get { return _enumerator; } }
    [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      // Both branches end in ReleaseNative; the disposing branch just goes through Destroy first.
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
      // Release is done, so the runtime is told not to run a finalizer for this instance as well.
      global::System.GC.SuppressFinalize(this);
      // Keeps this reachable until Dispose(true) has finished with the native pointers.
      global::System.GC.KeepAlive(this);
    }
  }
}
