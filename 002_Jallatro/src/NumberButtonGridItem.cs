/// <summary>
/// Button grid cell for an int that also shows the value as its label.
/// </summary>
public class NumberButtonGridItem : ButtonGridItem<int>
{
	public override void Populate(int value)
	{
		base.Populate(value);
		labelText = value.ToString();
	}
}
