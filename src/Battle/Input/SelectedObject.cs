namespace Battle.Input
{
    /// <summary>
    /// The button, card and field under the pointer; a filter may drop any of them.
    /// </summary>
    public class SelectedObject
    {
        public BattleButton Button;
        public BattleCardItem Card;
        public FieldController Field;

        public void DeselectButton() { Button = null; }
        public void DeselectCard() { Card = null; }
        public void DeselectField() { Field = null; }
    }
}
