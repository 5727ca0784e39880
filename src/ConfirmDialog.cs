/// <summary>
/// Carries the message text shown by ConfirmDialog.
/// </summary>
public class ConfirmDialogData : DoubleDialogData
{
}

/// <summary>
/// Yes/no confirmation behind Dialog.Confirm; it behaves as DoubleDialog does.
/// </summary>
public class ConfirmDialog : DoubleDialog
{
}
