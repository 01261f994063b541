using System;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ResultsManagement;
using Agilent.TMFramework.Sequencing;

namespace Agilent.TMFramework.ComponentModel.Utility {
    #region TmExecutableChildStateChangeEventHandler

    /// <summary>
    /// Delegate for TmExecutableChildStateChangeE event that may be bound to a TmExecutableChildStateChange event handler 
    /// callback function signature.
    /// </summary>
    public delegate void TmExecutableChildStateChangeEventHandler(object sender, TmExecutableChildStateChangeEventArgs data);

    #endregion

    #region TmExecutableStateChangeEventHandler

    /// <summary>
    /// Delegate for the StateChanged event of an executable.
    /// </summary>
    public delegate void TmExecutableStateChangeEventHandler(object sender, TmExecutableStateChangeEventArgs e);

    #endregion
}
