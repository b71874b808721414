/*
 * Creates a native device enumerator and mirrors its render and capture lists in two observable
 * collections, and its six default devices in properties. Three native callbacks re-run the same
 * sync methods the constructor runs first. Each sync re-reads the whole native state and ignores
 * the event data. Device wrappers are matched to native endpoints by address, so a wrapper
 * survives every sync while its endpoint stays listed. ReleaseNative stops the callbacks and then
 * releases the native enumerator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GazelleCore;

namespace Gazelle.Clr
{
  public partial class AudioDeviceEnumerator
  {
    /// <summary>
    /// Lists the machine's endpoints as new device objects. They share their native endpoints, so
    /// they stay valid after this enumerator is disposed; whoever takes one disposes it.
    /// </summary>
    public unsafe AudioDeviceEnumerator()
    {
      var native = new NativeAudioDeviceEnumerator();
      // The native object is held only as a typed pointer to its address; the Native property
      // turns that address back into the managed wrapper on each use.
      _enumerator = (global::Gazelle.Core.AudioDeviceEnumerator*)native.Address;
      _renderDevices = new ObservableCollection<AudioRenderDevice>();
      _captureDevices = new ObservableCollection<AudioCaptureDevice>();
      // The lists are filled before the defaults because EnumeratorOnPropertyChanged looks each
      // default up in _renderDevices and _captureDevices; run first, it would find empty lists and
      // set every default to null.
      EnumeratorRenderDevicesOnCollectionChanged();
      EnumeratorCaptureDevicesOnCollectionChanged();
      EnumeratorOnPropertyChanged();
      // Registration follows the initial sync, so each callback only has to bring already-filled
      // collections up to date.
      _enumeratorOnPropertyChangedRegistrationToken = NativeCallbacks.Register<global::std.PropertyChangedRegistrationToken, AudioDeviceEnumerator>(native.Address, "PropertyChanged", this, (o, e) => o.EnumeratorOnPropertyChanged());
      _enumeratorRenderDevicesOnCollectionChangedRegistrationToken = NativeCallbacks.Register<global::std.CollectionChangedRegistrationToken, AudioDeviceEnumerator>(native.Address, "RenderDevices.CollectionChanged", this, (o, e) => o.EnumeratorRenderDevicesOnCollectionChanged());
      _enumeratorCaptureDevicesOnCollectionChangedRegistrationToken = NativeCallbacks.Register<global::std.CollectionChangedRegistrationToken, AudioDeviceEnumerator>(native.Address, "CaptureDevices.CollectionChanged", this, (o, e) => o.EnumeratorCaptureDevicesOnCollectionChanged());
    }

    /// <summary>
    /// The finalizer path passes false to Dispose.
    /// </summary>
    ~AudioDeviceEnumerator()
    {
      Dispose(false);
    }

    private unsafe NativeAudioDeviceEnumerator Native { get { return (NativeAudioDeviceEnumerator)NativeObject.FromAddress((long)Enumerator); } }

    private void EnumeratorOnPropertyChanged()
    {
      var native = Native;
      // Find gives null when the native default's address is not in the mirrored list, so a
      // default can be null while devices exist.
      DefaultConsoleRenderDevice = Find(_renderDevices, native.GetDefaultDevice(false, AudioDeviceRole.Console));
      DefaultMultimediaRenderDevice = Find(_renderDevices, native.GetDefaultDevice(false, AudioDeviceRole.Multimedia));
      DefaultCommunicationsRenderDevice = Find(_renderDevices, native.GetDefaultDevice(false, AudioDeviceRole.Communications));
      DefaultConsoleCaptureDevice = Find(_captureDevices, native.GetDefaultDevice(true, AudioDeviceRole.Console));
      DefaultMultimediaCaptureDevice = Find(_captureDevices, native.GetDefaultDevice(true, AudioDeviceRole.Multimedia));
      DefaultCommunicationsCaptureDevice = Find(_captureDevices, native.GetDefaultDevice(true, AudioDeviceRole.Communications));
    }

    private void EnumeratorRenderDevicesOnCollectionChanged()
    {
      Follow(_renderDevices, Native.RenderDevices, device => new AudioRenderDevice(device));
    }

    private void EnumeratorCaptureDevicesOnCollectionChanged()
    {
      Follow(_captureDevices, Native.CaptureDevices, device => new AudioCaptureDevice(device));
    }

    /// <summary>
    /// Removes the devices that the native list no longer has (without disposing them: they may
    /// have been taken) and adds new ones for its new endpoints.
    /// </summary>
    private static void Follow<T>(ObservableCollection<T> devices, IReadOnlyList<long> nativeDevices, Func<long, T> create) where T : AudioDevice
    {
      // Walking backwards keeps RemoveAt from shifting entries not yet visited. For example, with
      // [A, B, C] and native [A, C], i = 2 keeps C, i = 1 removes B and i = 0 keeps A.
      for (var i = devices.Count - 1; 0 <= i; i--)
      {
        if (!nativeDevices.Contains(devices[i].Address))
        {
          devices.RemoveAt(i);
        }
      }

      // Existing wrappers are kept, so subscribers hold the same objects across changes. Only
      // unknown addresses get a new device, appended at the end rather than at the native
      // position.
      foreach (var device in nativeDevices)
      {
        if (Find(devices, device) == null)
        {
          devices.Add(create(device));
        }
      }
    }

    private static T Find<T>(IEnumerable<T> devices, long device) where T : AudioDevice
    {
      // Gives the first device with that address, or null when none matches.
      return devices.FirstOrDefault(d => d.Address == device);
    }

    /// <summary>
    /// Releases the native enumerator, whose endpoints live on in the devices that share them.
    /// </summary>
    private unsafe void ReleaseNative()
    {
      // The callbacks go first because each handler reads Native, which would be invalid once
      // _enumerator is cleared below.
      NativeCallbacks.Unregister(ref _enumeratorOnPropertyChangedRegistrationToken);
      NativeCallbacks.Unregister(ref _enumeratorRenderDevicesOnCollectionChangedRegistrationToken);
      NativeCallbacks.Unregister(ref _enumeratorCaptureDevicesOnCollectionChangedRegistrationToken);
      // Clearing the pointer after Release makes a second call skip the release.
      if (_enumerator != null)
      {
        Native.Release();
        _enumerator = null;
      }
    }
  }
}
