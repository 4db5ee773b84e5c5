using System;
using System.Collections.Generic;
using Dorrorel_Core.Interfaces.Sources;
using BriveRa.EventArgs;

namespace BriveRa
{

    #region Autotracking Properties

    /// <summary>
    /// The Autotracking Tracking Status
    /// </summary>
    public partial class PanasonicAwSeriesDriver : IDorrorelAutoTracking
    {
        /// <inheritdoc />
        public bool SupportsAutoTracking
        {
            get => _supportsAutoTracking;
            internal set => UpdateProperty(ref _supportsAutoTracking, value);
        }

        /// <inheritdoc />
        public bool IsAutoTrackingOn
        {
            get => _isAutoTrackingOn;
            // All these setters only mark a pending change; nothing is raised until
            // UpdateCameraState runs.
            private set => UpdateProperty(ref _isAutoTrackingOn, value);
        }
        /// <inheritdoc />
        public AutoTrackingStatus AutoTrackingStatus
        {
            get => _autoTrackingStatus;
            private set => UpdateProperty(ref _autoTrackingStatus, value);
        }

        /// <inheritdoc />
        public bool IsAutoTrackingAutoStartOn
        {
            get => _isAutoTrackingAutoStartOn;
            private set => UpdateProperty(ref _isAutoTrackingAutoStartOn, value);
        }

        /// <inheritdoc />
        public AutoTrackingAngleState AutoTrackingAngleState
        {
            get => _autoTrackingAngleState;
            private set => UpdateProperty(ref _autoTrackingAngleState, value);
        }

      
    }
    #endregion

    /// <summary>
    ///     Camera Interface for Getting Event Data and Enumerations.
    /// </summary>
    public partial class PanasonicAwSeriesDriver
    {
        /// <inheritdoc />
        public bool IsPoweredOn
        {
            get => _isPoweredOn;
            internal set => UpdateProperty(ref _isPoweredOn, value);
        }

        /// <inheritdoc />
        public ushort LastPreset
        {
            get => _lastPreset;
            internal set => UpdateProperty(ref _lastPreset, value);
        }

        /// <inheritdoc />
        public string Title
        {
            get => _title;
            internal set => UpdateProperty(ref _title, value);
        }

        #region Backing Fields for Variables and Capabilities

        private bool _isPoweredOn;
        private ushort _lastPreset;
        private bool _supportsAutoTracking = true;
        private bool _isAutoTrackingOn;
        private AutoTrackingStatus _autoTrackingStatus;
        private bool _isAutoTrackingAutoStartOn;
        private AutoTrackingAngleState _autoTrackingAngleState;
        private string _title = "AWCamera";
        /// <summary>
        /// Set by UpdateProperty and cleared by UpdateCameraState, so several changes in a row lead
        /// to one event.
        /// </summary>
        private bool _pendingChanges;

        #endregion

        /// <summary>
        ///     Store a changed value and mark that a change notification is pending
        /// </summary>
        /// <param name="field">the backing field to store the change</param>
        /// <param name="newValue">the new value for the property</param>
        /// <typeparam name="T">the type of the property</typeparam>
        void UpdateProperty<T>(ref T field, T newValue)
        {
            //see if any of the properties have in fact been changed and then update the field
            if (EqualityComparer<T>.Default.Equals(field, newValue)) return;
            
            //property has been changed
            field = newValue;
            //mark that there is a change
            _pendingChanges = true;
        }

        /// <inheritdoc />
        public event EventHandler<CameraStateEventArgs>? CameraStateChanged;

        /// <summary>
        ///     Invokes the event so that any subscribers know that something has changed
        /// </summary>
        private void UpdateCameraState()
        {
            //see if there is any reason to fire the event
            if (!_pendingChanges) return;

            // Cleared before the event is raised, so changes made by a subscriber during the event
            // start a fresh pending flag.
            _pendingChanges = false;
            //Create the event object to make everything more readable
            var e = new CameraStateEventArgs
            {
                IsPoweredOn               = IsPoweredOn,
                LastPreset                = LastPreset,
                IsAutoTrackingOn          = IsAutoTrackingOn,
                AutoTrackingStatus        = AutoTrackingStatus,
                IsAutoTrackingAutoStartOn = IsAutoTrackingAutoStartOn,
                AutoTrackingAngle         = AutoTrackingAngleState,
                Title                     = Title
            };

            //send it to any subscribers, doing it this way as it provides null route protection to any subscriber count.
            CameraStateChanged?.Invoke(this, e);
        }
    }
}
