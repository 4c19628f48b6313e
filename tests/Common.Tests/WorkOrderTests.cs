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
}
