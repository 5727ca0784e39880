using UnityEngine;

/// <summary>
/// UIManagerで用いるデータを受け取るための基底クラス
/// ReceivableDataBaseから派生したクラスを作成してセットしています。
/// </summary>
public abstract class ReceivableDataBase
{
}
