using Common.Models;
using Xunit;

public class WorkOrderTests
{
    [Fact]
    public void ImageNameMustBeAFileNameAndNotBlank()
    {
        var image = new WorkOrderImage { IName = "  " };
        Assert.True(image.HasError);
        Assert.Equal(WorkOrderImage.ImageNameErrorEmptyMnemonic, image[nameof(WorkOrderImage.IName)]);

        image.IName = "a/b";
        Assert.Equal(WorkOrderImage.ImageNameErrorInvalidCharactersMnemonic, image[nameof(WorkOrderImage.IName)]);

        image.IName = "Image 1";
        Assert.False(image.HasError);
        Assert.Equal("Image 1", image.IName);
    }

    // Saving an image as a template: a blank name or one that is no file name is refused.
    [Fact]
    public void TemplateNameMustBeAFileNameAndNotBlank()
    {
        var template = new WorkOrderTemplate { TName = "" };
        Assert.Equal(WorkOrderTemplate.TemplateNameErrorEmptyMnemonic, template[nameof(WorkOrderTemplate.TName)]);

        template.TName = "a/b";
        Assert.Equal(WorkOrderTemplate.TemplateNameErrorInvalidCharactersMnemonic, template[nameof(WorkOrderTemplate.TName)]);
    }
}
