public class XboxPlayerCardSelectable : AGESelectable
{
}
