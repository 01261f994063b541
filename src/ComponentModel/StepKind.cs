using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ResultsManagement;

namespace Agilent.TMFramework.ComponentModel {
    #region StepKind type and class

    /// <summary> Identifies the kind of section step. </summary>
    public enum StepKind {
        ///<summary> No step requested </summary>
        None,
        ///<summary> Step into the next section </summary>
        Into,
        ///<summary> Step over the next section </summary>
        Over,
        ///<summary> Step out of the section the Parent is in. </summary>
        OutOf
    }

    #endregion
}
