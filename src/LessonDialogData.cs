/*
 * Carries a LessonModel to a dialog as a ReceivableDataBase payload.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Layout;
using TMPro;
using Extensions;

public class LessonDialogData : ReceivableDataBase
{
    public LessonModel model;
}
