/// <summary>
/// Value pairing a selection category with a sub-category ID, defaulting to None and -1, where
/// equality means both fields match.
/// </summary>
public struct SelectionCategoryData
{
	public SelectionCategory Category;
	public int SubCategoryID;

	public SelectionCategoryData(SelectionCategory category = SelectionCategory.None, int subCategoryID = -1)
	{
		this.Category = category;
		this.SubCategoryID = subCategoryID;
	}

	public override bool Equals(object obj)
	{
		// The cast unboxes obj, so passing null or an object of another type throws instead of
		// returning false.
		return (SelectionCategoryData)obj == this;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static bool operator ==(SelectionCategoryData x, SelectionCategoryData y)
	{
		// Example: (None, -1) equals a default-constructed value made with no arguments, but
		// differs from (None, 0).
		return x.Category == y.Category && x.SubCategoryID == y.SubCategoryID;
	}

	public static bool operator !=(SelectionCategoryData x, SelectionCategoryData y)
	{
		return !(x == y);
	}
}
