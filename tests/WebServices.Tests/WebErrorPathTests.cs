using System;
using System.IO;
using WebServices.Factory;
using WebServices.REST;
using Xunit;

public class WebErrorPathTests
{
    // A text reply with no body, and a download whose destination folder is missing (the write fails after a 200), come back unsuccessful.
    [Theory]
    [InlineData("empty", ResponseDataType.String)]
    [InlineData("file", ResponseDataType.FileStream)]
    public async System.Threading.Tasks.Task ReplyThatCannotBeUsedIsUnsuccessful(string path, ResponseDataType type)
    {
        using (var server = new TestServer())
        {
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out.bin");
            var request = new WebServiceRequestData { EndPointURI = server.Url + path, MethodType = RequestMethod.GET, ExpectedResponseDataType = type, OverwriteOutputFilePath = target };
            var response = await ((RestFulWebservice)new WebserviceFactory().Get("REST")).ExecuteAPI(request);
            Assert.False(response.Success);
            Assert.False(File.Exists(target));
        }
    }
}
