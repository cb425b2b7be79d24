namespace SELBERO.DTM.Communication
{
    /// <summary>Delegate definition for a validation finished event.</summary>
    public delegate void DelegateValidateFinished(object source, bool success);
}
