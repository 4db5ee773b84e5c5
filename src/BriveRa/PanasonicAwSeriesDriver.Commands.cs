/*
 * Sends control commands to the camera and turns its text replies into driver state. Each command
 * that reaches the camera runs on Task.Run and awaits SendCommand, using a URL built by
 * GetFullCameraCommand or GetFullPtzCommand. Most commands change properties only when the reply
 * matches the expected text. UpdateCameraState then raises CameraStateChanged, but only if a
 * property setter recorded a real change. Polling goes through GetCameraInfo: ParseCameraInfo
 * matches the whole reply with one regex, passes the match to the per-field Parse helpers, and
 * ends with a single UpdateCameraState.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dorrorel_Core.Interfaces.Sources;
using BriveRa.EventArgs;

namespace BriveRa
{
    /// <summary>
    ///     Class For Controlling the Camera Devices Device Driver.
    /// </summary>
    public partial class PanasonicAwSeriesDriver
    {
        #region Auto Tracking

        /// <inheritdoc />
        public void AutoTrackingOn()
        {
            ClassLogger.Debug("[{Device}]: Enabling Auto-Tracking", this);
            // The method returns at once, and the send, reply check and state update run on a pool
            // thread. Callers cannot await the result; a failed send shows only through
            // ErrorReceived and Status from SendCommand.
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("OSL:B6:1"));
                // On success the reply repeats the command text. Any other reply, including "Err"
                // or "Err - ..." from SendCommand, leaves every property as it was.
                if (response != "OSL:B6:1") return;
                IsAutoTrackingOn = true;
                // Zeroing LastPreset marks that no stored preset is current.
                LastPreset = 0;
                // UpdateCameraState fires one event covering both assignments, and only if at
                // least one of them changed a value.
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void AutoTrackingOff()
        {
            ClassLogger.Debug("[{Device}]: Disabling Auto-Tracking", this);
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("OSL:B6:0"));
                if (response != "OSL:B6:0") return;
                IsAutoTrackingOn = false;
                LastPreset = 0;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void AutoTrackingStart()
        {
            ClassLogger.Debug("[{Device}]: Starting Auto-Tracking Mode", this);

            // This checks the cached IsAutoTrackingOn, which follows the last poll or the last
            // confirmed AutoTrackingOn/Off reply rather than a fresh query.
            if (!IsAutoTrackingOn)
            {
                ClassLogger.Warning("[{Device}]: Auto-Tracking is not enabled. Please enable it before starting auto-tracking mode", this);
                ErrorReceived?.Invoke(this, new ErrorMessageEventArgs { Message = "Auto-Tracking is not enabled. Please enable it before starting auto-tracking mode" });
                return;
            }
            Task.Run(async () =>
            {
                // The status is queried only after the camera confirms the start, so a refused
                // start sends nothing further.
                var response = await SendCommand(GetFullCameraCommand("OSL:BC:1"));
                if (response != "OSL:BC:1") return;
                //Auto tracking mode started. check for the tracking status
                var statusResponse = await SendCommand(GetFullCameraCommand("QSL:BB"));
                // Only the last character of the status reply is used as the digit, so a reply
                // ending in "2" gives Multiple. A digit outside 0–2 leaves AutoTrackingStatus
                // unchanged.
                ParseAutoTrackingStatusString(statusResponse[statusResponse.Length - 1].ToString());
                LastPreset = 0;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void AutoTrackingStop()
        {
            ClassLogger.Debug("[{Device}]: Stopping Auto-Tracking Mode", this);
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("OSL:BC:0"));
                if (response != "OSL:BC:0") return;
                // The status is set to Lost locally, without asking the camera.
                AutoTrackingStatus = AutoTrackingStatus.Lost;
                LastPreset         = 0;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void AutoTrackingAutoStartOn()
        {
            ClassLogger.Debug("[{Device}]: Enabling Auto-Tracking Auto-Start Behavior", this);
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("OSL:BD:1"));
                if (response != "OSL:BD:1") return;
                IsAutoTrackingAutoStartOn = true;
                LastPreset                = 0;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void AutoTrackingAutoStartOff()
        {
            ClassLogger.Debug("[{Device}]: Disabling Auto-Tracking Auto-Start Behavior", this);
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("OSL:BD:0"));
                if (response != "OSL:BD:0") return;
                IsAutoTrackingAutoStartOn = false;
                LastPreset                = 0;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void SetAutoTrackingAngle(AutoTrackingAngleState angleState)
        {
            ClassLogger.Debug("[{Device}]: Setting Auto-Tracking Angle Mode to {AngleState}", this, angleState);

            // The digits follow the enum's declaration order, the same order the poll parser uses
            // when it casts 0–2 back. An undefined enum value throws here on the caller's thread,
            // before any task starts.
            string angleStateCommand = angleState switch
            {
                AutoTrackingAngleState.Off => "0",
                AutoTrackingAngleState.FullBody => "1",
                AutoTrackingAngleState.UpperBody => "2",
                _ => throw new ArgumentOutOfRangeException(nameof(angleState),
                    $"Not expected auto tracking angle state value: {angleState}")
            };

            var command = "OSL:B7:" + angleStateCommand;
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand(command));
                // The reply must repeat the same full command string, for example "OSL:B7:2" for
                // UpperBody.
                if (response != command) return;
                // Unlike the other auto-tracking commands, this one leaves LastPreset unchanged.
                AutoTrackingAngleState = angleState;
                UpdateCameraState();
            });
        }
        #endregion

        #region Helpers

        /// <summary>
        ///     Pull the Camera Information From The Camera
        /// </summary>
        private void GetCameraInfo()
        {
            // This runs on each timer tick and once at Register. SendCommand's semaphore queues it
            // behind or ahead of user commands, so ticks can overlap without two requests being in
            // flight at once.
            Task.Run(async () =>
            {
                //Get Camera Data
                ClassLogger.Debug("[{Device}]: Getting Camera Info", this);
                var camResponse = await SendCommand(GetCameraInfoCommand());

                // When the send fails, the "Err..." text cannot match the pattern, so the failure
                // is reported again as an unparseable reply.
                ParseCameraInfo(camResponse);
            });
        }


        /// <summary>
        ///     Parse Polled Camera Information
        /// </summary>
        /// <param name="message"></param>
        private void ParseCameraInfo(string message)
        {
            // Neither option changes what this pattern matches: it has no ^ or $, and its line
            // breaks are written as \n escapes, not literal whitespace.
            const RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
            // Seven fields are expected in a fixed order, each ending in a newline: p<digit>,
            // TITLE:<no spaces>, s<one or two digits>, then OSL:B6, OSL:B7, OSL:BB and OSL:BD,
            // each with one digit. The lazy (?:\s|\S)*? spans skip any lines between them. If any
            // field is missing or out of order, the whole match fails and no property is updated.
            var match = Regex.Match(message,
                                    "(?:p(?'Power'\\d))\n(?:\\s|\\S)*?\n(?:TITLE\\:(?'Title'\\S*))\n(?:\\s|\\S)*?\n(?:s(?'Preset'\\d{1,2}))\n" +
                                    "(?:\\s|\\S)*?\n" +
                                    "(?:OSL\\:B6\\:(?'AutoTrackingState'\\d))" +
                                    "\n(?:\\s|\\S)*?\n" +
                                    "(?:OSL\\:B7\\:(?'AutoTrackingAngleState'\\d))" +
                                    "\n(?:\\s|\\S)*?\n" +
                                    "(?:OSL:BB:(?'AutoTrackingStatus'\\d))" +
                                    "\n(?:\\s|\\S)*?\n" +
                                    "(?:OSL\\:BD\\:(?'AutoTrackingAutoStart'\\d))" +
                                    "\n(?:\\s|\\S)*?", options);

            if (!match.Success)
            {
                ClassLogger.Warning("[{Device}]: Unable to parse camera info response [{Response}]", this, message);
                ErrorReceived?.Invoke(this, new ErrorMessageEventArgs { Message = $"Unable to parse camera info response [{message}]" });
            }
            else
            {
                // Each helper reads one named group and only assigns its own property. The single
                // UpdateCameraState afterwards sends all changes from this poll in one event.
                ParsePowerResponse(match);
                ParseTitleResponse(match);
                ParsePresetResponse(match);
                ParseAutoTrackingStateResponse(match);
                ParseAutoTrackingAngleStateResponse(match);
                ParseAutoTrackingStatusResponse(match);
                ParseAutoTrackingAutoStartResponse(match);
                UpdateCameraState();
            }
        }

        private void ParsePowerResponse(Match match)
        {
            try
            {
                var powerValue = match.Groups["Power"].Value;
                ClassLogger.Verbose("[{Device}]: Parsing Power State: [{PowerState}]", this, powerValue);
                // Any value other than "0" or "1" leaves IsPoweredOn unchanged.
                switch (powerValue)
                {
                    case "0":
                        IsPoweredOn = false;
                        break;
                    case "1":
                        IsPoweredOn = true;
                        break;
                }
            }
            catch
            {
                //Do nothing
            }
        }

        private void ParseTitleResponse(Match match)
        {
            try
            {
                var title = match.Groups["Title"].Value;
                ClassLogger.Verbose("[{Device}]: Parsing Title: [{Title}] ", this, title);
                Title = title;
            }
            catch
            {
                //Do Nothing
            }
        }

        private void ParsePresetResponse(Match match)
        {
            try
            {
                // Each successful poll rewrites LastPreset as the camera's preset plus one, so it
                // is always at least 1. A 0 set by a move or command therefore lasts only until
                // the next successful poll.
                var rawPresetResp = match.Groups["Preset"].Value;
                ClassLogger.Verbose("[{Device}]: Parsing Preset: [{Preset}] ", this, rawPresetResp);
                // Leading zeros parse normally: "s04" gives 4, and the line below stores
                // LastPreset 5.
                if (ushort.TryParse(rawPresetResp, out var preset))
                {
                    // Values above 99 are dropped; the pattern allows at most two digits. The camera's
                    // 0-based number becomes the 1-based LastPreset, as in the command paths.
                    if (preset <= 99) LastPreset = (ushort)(preset + 1);
                }
            }
            catch
            {
                //Do Nothing
            }
        }

        private void ParseAutoTrackingStateResponse(Match match)
        {
            try
            {
                var isAutoTrackingOnValue = match.Groups["AutoTrackingState"].Value;
                ClassLogger.Verbose("[{Device}]: Parsing Auto Tracking State: [{AutoTrackingState}]", this, isAutoTrackingOnValue);
                switch (isAutoTrackingOnValue)
                {
                    case "0":
                        IsAutoTrackingOn = false;
                        break;
                    case "1":
                        IsAutoTrackingOn = true;
                        break;
                }
            }
            catch
            {
                //Do nothing
            }
        }

        private void ParseAutoTrackingStatusResponse(Match match)
        {
            try
            {
                var autoTrackingStatusValue = match.Groups["AutoTrackingStatus"].Value;
                ParseAutoTrackingStatusString(autoTrackingStatusValue);
            }
            catch
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Both the poll path and AutoTrackingStart use this method. It accepts only 0–2, cast in
        /// declaration order to Lost, Tracking and Multiple; non-numeric or out-of-range text is
        /// ignored.
        /// </summary>
        private void ParseAutoTrackingStatusString(string autoTrackingStatus)
        {
            try
            {
                ClassLogger.Verbose("[{Device}]: Parsing Auto Tracking Status: [{AutoTrackingStatus}]", this, autoTrackingStatus);

                if (int.TryParse(autoTrackingStatus, out var statusValue) && statusValue >= 0 && statusValue <= 2)
                {
                    AutoTrackingStatus = (AutoTrackingStatus)statusValue;
                }
            }
            catch
            {
                //Do nothing
            }
        }

        private void ParseAutoTrackingAngleStateResponse(Match match)
        {
            try
            {
                var angleStateValue = match.Groups["AutoTrackingAngleState"].Value;
                ClassLogger.Verbose("[{Device}]: Parsing Auto Tracking Angle State: [{AutoTrackingAngleState}]", this, angleStateValue);

                // The same 0–2 guard applies, and the digits are the ones SetAutoTrackingAngle
                // sends for Off, FullBody and UpperBody.
                if (int.TryParse(angleStateValue, out var val) && val >= 0 && val <= 2)
                {
                    AutoTrackingAngleState = (AutoTrackingAngleState)val;
                }
            }
            catch
            {
                //Do Nothing
            }
        }

        private void ParseAutoTrackingAutoStartResponse(Match match)
        {
            try
            {
                var autoTrackingAutoStartValue = match.Groups["AutoTrackingAutoStart"].Value;
                ClassLogger.Verbose("[{Device}]: Parsing Auto Tracking Auto Start: [{AutoTrackingAutoStart}]", this, autoTrackingAutoStartValue);

                // Only "0" and "1" change the property; anything else is ignored.
                switch (autoTrackingAutoStartValue)
                {
                    case "0":
                        IsAutoTrackingAutoStartOn = false;
                        break;
                    case "1":
                        IsAutoTrackingAutoStartOn = true;
                        break;
                }
            }
            catch
            {
                //Do Nothing
            }
        }

        #endregion

        #region Pan And Tilt

        /// <inheritdoc />
        public void Up()
        {
            // "%23" is the URL encoding of '#', so the camera receives "#T75". The lambda's
            // returned reply is discarded, and moves never touch driver state.
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Moving Up", this);
                return await SendCommand(GetFullPtzCommand("%23T75"));
            });
        }

        /// <inheritdoc />
        public void Down()
        {
            // Down sends 25, the value on the other side of the 50 that PanStop sends.
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Moving Down", this);
                return await SendCommand(GetFullPtzCommand("%23T25"));
            });
        }

        /// <inheritdoc />
        public void Left()
        {
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Moving Left", this);
                // Pan uses P with the same 25/75 pair as tilt uses with T.
                return await SendCommand(GetFullPtzCommand("%23P25"));
            });
        }

        /// <inheritdoc />
        public void Right()
        {
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Moving Right", this);
                return await SendCommand(GetFullPtzCommand("%23P75"));
            });
        }

        /// <inheritdoc />
        public void PanStop()
        {
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Stopping Pan Movement", this);
                // Both the pan and the tilt stop are sent, because a move may be on either axis.
                // The replies are not checked.
                await SendCommand(GetFullPtzCommand("%23P50"));
                await SendCommand(GetFullPtzCommand("%23T50"));
                // An event is raised only when a preset was current, because zeroing an existing 0
                // would record no change.
                if (LastPreset == 0) return;
                LastPreset = 0;
                UpdateCameraState();
            });
        }

        #endregion

        #region Power

        /// <inheritdoc />
        public void PowerOn()
        {
            ClassLogger.Debug("[{Device}]: Powering On", this);
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("%23O1"));
                // A power reply is "p1" or "p0", not a copy of the command, so the check compares
                // against that form.
                if (response != "p1") return;
                IsPoweredOn = true;
                LastPreset  = 0;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void PowerOff()
        {
            ClassLogger.Debug("[{Device}]: Powering Off", this);
            Task.Run(async () =>
            {
                var response = await SendCommand(GetFullCameraCommand("%23O0"));
                if (response != "p0") return;
                IsPoweredOn = false;
                LastPreset  = 0;
                UpdateCameraState();
            });
        }

        #endregion

        #region Presets

        /// <inheritdoc />
        public void SetPreset(byte presetNumber)
        {
            ClassLogger.Debug("[{Device}]: Setting Preset {PresetNumber}", this, presetNumber);
            // Numbers outside 1–9 return silently, with no log warning and no error event.
            if (presetNumber < 1 || presetNumber > 9) return;
            // Inside the task the number becomes the camera's 0-based form. For example, preset 3
            // becomes 2, is stored with "%23M02" and is then recalled with "%23R02".
            Task.Run(async () =>
            {
                //convert to 0-9 presetting
                presetNumber -= 1;
                //do the operations that would need to be done
                await SendCommand(GetFullPtzCommand($"%23M{presetNumber:D2}"));
                // Only the recall reply is checked, and the store reply is ignored. Success is "s"
                // plus the two-digit number, such as "s02".
                var result = await SendCommand(GetFullPtzCommand($"%23R{presetNumber:D2}"));

                //parse responses
                if (result != $"s{presetNumber:D2}") return;
                // This undoes the earlier decrement, so 2 becomes 3 again for the 1-based
                // LastPreset.
                presetNumber++;
                LastPreset = presetNumber;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void RecallPreset(byte presetNumber)
        {
            ClassLogger.Debug("[{Device}]: Recalling Preset {PresetNumber}", this, presetNumber);
            // The range check matches SetPreset, so recall and store accept the same 1–9 numbers.
            if (presetNumber < 1 || presetNumber > 9) return;
            Task.Run(async () =>
            {
                //convert to 0-9 presetting
                presetNumber -= 1;
                //do the operations that would need to be done
                var result = await SendCommand(GetFullPtzCommand($"%23R{presetNumber:D2}"));

                //parse responses
                if (result != $"s{presetNumber:D2}") return;
                presetNumber++;
                LastPreset = presetNumber;
                UpdateCameraState();
            });
        }

        /// <inheritdoc />
        public void ClearPreset(byte presetNumber)
        {
            ClassLogger.Debug("[{Device}]: Clearing Preset {PresetNumber}", this, presetNumber);
            // The range check again keeps the 0-based number within 00–08 on the wire.
            if (presetNumber < 1 || presetNumber > 9) return;
            Task.Run(async () =>
            {
                //convert to 0-9 presetting
                presetNumber -= 1;
                //do the operations that would need to be done
                var result = await SendCommand(GetFullPtzCommand($"%23C{presetNumber:D2}"));

                //parse responses
                if (result != $"s{presetNumber:D2}") return;
                // A confirmed clear zeroes LastPreset even when the cleared preset was not the
                // current one.
                LastPreset = 0;
                UpdateCameraState();
            });
        }

        #endregion

        #region Zoom

        /// <inheritdoc />
        public void ZoomOut()
        {
            // Zoom follows the same pattern as pan and tilt: 25 out, 75 in and 50 to stop, with
            // the reply discarded.
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Zooming Out", this);
                return await SendCommand(GetFullPtzCommand("%23Z25"));
            });
        }

        /// <inheritdoc />
        public void ZoomIn()
        {
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Zooming In", this);
                return await SendCommand(GetFullPtzCommand("%23Z75"));
            });
        }

        /// <inheritdoc />
        public void ZoomStop()
        {
            Task.Run(async () =>
            {
                ClassLogger.Debug("[{Device}]: Stopping Zoom Movement", this);
                await SendCommand(GetFullPtzCommand("%23Z50"));
                // This has the same guard as PanStop, so a stop while no preset is current raises
                // no event.
                if (LastPreset == 0) return;
                LastPreset = 0;
                UpdateCameraState();
            });
        }
        #endregion
    }
}
