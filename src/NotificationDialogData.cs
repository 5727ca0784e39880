/*
 * Dialog payload holding one int field, categoty, passed as ReceivableDataBase.
 */
using Common;

public class NotificationDialogData : ReceivableDataBase
{
    public int categoty;
}
