// Stand-in for the SharpDX.DirectInput package, which the NuGet registry here does not serve.
// It is a device's plain stand-in with only the members that FenvaTo calls: no controller is
// attached on this machine, so GetDevices lists none, and a Joystick acquires and polls without
// error and buffers no updates. On Windows the real package takes its place.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Joystick = 20,
        Gamepad = 21,
    }

    [Flags]
    public enum DeviceEnumerationFlags
    {
        AttachedOnly = 1,
    }

    /// <summary>
    /// Byte offsets of the fields in DirectInput's joystick state; saved profiles hold these values.
    /// </summary>
    public enum JoystickOffset
    {
        X = 0,
        Y = 4,
        RotationX = 12,
        RotationY = 16,
        PointOfViewControllers0 = 32,
        PointOfViewControllers1 = 36,
        PointOfViewControllers2 = 40,
        PointOfViewControllers3 = 44,
        Buttons0 = 48,
    }

    public struct JoystickUpdate
    {
        public JoystickOffset Offset { get; set; }
        public int Value { get; set; }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
    }

    public class DirectInput : IDisposable
    {
        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>();
        }

        public void Dispose()
        {
        }
    }

    public class JoystickProperties
    {
        public int BufferSize { get; set; }
        public int DeadZone { get; set; }
    }

    public class Joystick : IDisposable
    {
        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
        }

        public JoystickProperties Properties { get; } = new JoystickProperties();

        public bool IsDisposed { get; private set; }

        public void Acquire()
        {
        }

        public void Poll()
        {
        }

        public JoystickUpdate[] GetBufferedData()
        {
            return new JoystickUpdate[0];
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
