/*
 * Three nested data holders describe a calibration record. A CalibrationData holds an array of
 * CalibrationSample objects and a point. Each sample holds an array of CalibrationSamplePoint
 * objects, and each of those pairs eye-side and screen-side integer coordinates with an integer
 * time. Values are set through public properties after the parameterless constructors run, so
 * arrays start null and points start at (0,0). Every class implements IDisposable: Dispose() calls
 * the protected Dispose(true) and then suppresses finalization.
 */
using System;
using System.Windows;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Draridex.GazeTracking.DataModels
{
  /// <summary>
  /// One pairing of eye and screen coordinates with a time value; all five integers stay zero until
  /// assigned.
  /// </summary>
  public class CalibrationSamplePoint : IDisposable
  {
    private int time;
    private int xEye;
    private int yEye;
    private int xScreen;
    private int yScreen;

    public int Time
    {
      get
      {
        return this.time;
      }
      set
      {
        this.time = value;
      }
    }

    public int XEye
    {
      get
      {
        return this.xEye;
      }
      set
      {
        this.xEye = value;
      }
    }

    public int YEye
    {
      get
      {
        return this.yEye;
      }
      set
      {
        this.yEye = value;
      }
    }

    public int XScreen
    {
      get
      {
        return this.xScreen;
      }
      set
      {
        this.xScreen = value;
      }
    }

    public int YScreen
    {
      get
      {
        return this.yScreen;
      }
      set
      {
        this.yScreen = value;
      }
    }

    public CalibrationSamplePoint()
    {
    }

    private void DisposeManaged()
    {
    }

    private void DisposeUnmanaged()
    {
    }

    /// <summary>
    /// Chooses by the flag: true runs the managed cleanup step, false the unmanaged one; the public
    /// Dispose passes true.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        this.DisposeManaged();
      }
      else
      {
        this.DisposeUnmanaged();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      // Tells the runtime not to run a finalizer for this object once Dispose has been called
      // explicitly.
      GC.SuppressFinalize(this);
    }
  }
  public class CalibrationSample : IDisposable
  {
    private bool enabledX;
    private bool enabledY;
    private int id;
    /// <summary>
    /// Point is a struct, so the getter returns a copy; setting X on that copy leaves the stored
    /// origin unchanged until Origin is assigned again.
    /// </summary>
    private Point origin;
    /// <summary>
    /// The array reference is stored and returned as given, so every holder of it sees element
    /// changes made through any other.
    /// </summary>
    private CalibrationSamplePoint[] points;

    public bool EnabledX
    {
      // MarshalAs U1 marshals the bool as a single byte in interop calls.
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.enabledX;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.enabledX = value;
      }
    }

    public bool EnabledY
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this.enabledY;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.enabledY = value;
      }
    }

    public int Id
    {
      get
      {
        return this.id;
      }
      set
      {
        this.id = value;
      }
    }

    public Point Origin
    {
      get
      {
        return this.origin;
      }
      set
      {
        this.origin = value;
      }
    }

    public CalibrationSamplePoint[] Points
    {
      get
      {
        return this.points;
      }
      set
      {
        this.points = value;
      }
    }

    public CalibrationSample()
    {
    }

    private void DisposeManaged()
    {
    }

    private void DisposeUnmanaged()
    {
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        this.DisposeManaged();
      }
      else
      {
        this.DisposeUnmanaged();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
  public class CalibrationData : IDisposable
  {
    private CalibrationSample[] samples;
    private Point eyeCenter;

    public CalibrationSample[] Samples
    {
      get
      {
        return this.samples;
      }
      set
      {
        this.samples = value;
      }
    }

    public Point EyeCenter
    {
      get
      {
        return this.eyeCenter;
      }
      set
      {
        this.eyeCenter = value;
      }
    }

    public CalibrationData()
    {
    }

    private void DisposeManaged()
    {
    }

    private void DisposeUnmanaged()
    {
    }

    /// <summary>
    /// Unlike the other two classes, this override acts on neither flag value, so Dispose here only
    /// suppresses finalization.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
