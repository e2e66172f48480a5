/// <summary>
/// Contract exposing a single read-only text description.
/// </summary>
public interface IDescriptionFeatureProvider
{
	string Description
	{
		get;
	}
}
