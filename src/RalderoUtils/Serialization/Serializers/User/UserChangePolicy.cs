using MHUtils.Extensions.IListExtensions;

public enum UserChangePolicy
{
	Normal,
	Silent,
	Ignore
}
