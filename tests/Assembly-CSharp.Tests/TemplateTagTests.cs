using Xunit;

namespace AssemblyCSharp.Tests
{
	public class TemplateTagTests
	{
		[Fact]
		public void RangeTagAcceptsAValueInsideAndRefusesOneOutside()
		{
			TemplateTag[] slot = { new TemplateTag(TemplateTagCategory.Room, "Room2") };
			TemplateTag[] template = { new TemplateTag(TemplateTagCategory.Room, "Room[1-3]") };
			Assert.True(TemplateTag.CheckTags(template, slot, true));

			slot[0] = new TemplateTag(TemplateTagCategory.Room, "Room4");
			Assert.False(TemplateTag.CheckTags(template, slot, true));
		}
	}
}
