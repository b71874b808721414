/*
 * Checks that ChannelSettings saved under one key come back in a new instance with the same key:
 * target id, mirroring operation, selected format text and input file name. A new instance under a
 * different key does not see the saved target id.
 */
using System;
using Draridex.DataModels;
using Gazelle.Clr;
using Xunit;

namespace Draridex.Tests
{
    public class ChannelSettingsTests
    {
        [Fact]
        public void SavedChannelSettingsComeBackUnderTheirKeyOnly()
        {
            // A fresh GUID on each run keeps a value left by an earlier run from making the round
            // trip pass, and the other key cannot hold it by chance.
            var targetId = Guid.NewGuid().ToString();
            var settings = new ChannelSettings("GazeTracking.EyeCamera");
            settings.TargetId = targetId;
            settings.VideoTargetMirroringOperation = MirroringOperation.RotationU180;
            settings.VideoTargetSelectedFormat = "MJPG 640x480 30fps";
            settings.InputFileName = "eye.avi";
            settings.Save();

            var restored = new ChannelSettings("GazeTracking.EyeCamera");
            Assert.Equal(targetId, restored.TargetId);
            Assert.Equal(MirroringOperation.RotationU180, restored.VideoTargetMirroringOperation);
            Assert.Equal("MJPG 640x480 30fps", restored.VideoTargetSelectedFormat);
            Assert.Equal("eye.avi", restored.InputFileName);

            // A second key proves the settings are stored per key rather than shared.
            var other = new ChannelSettings("GazeTracking.FrontCamera");
            Assert.NotEqual(targetId, other.TargetId);
        }
    }
}
