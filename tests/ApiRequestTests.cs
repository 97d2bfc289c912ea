using System;
using System.IO;
using Evvezo.ACM;
using Xunit;

namespace Tests
{
    public class ApiRequestTests : SdkTest
    {
        [Fact]
        public void GetAndPostReturnTheAnswerAndOtherMethodsThrow()
        {
            string server = "http://127.0.0.1:" + Port;
            ApiRequest get = new ApiRequest(server + "/ACS/Config/v1/demo/ACM_Config.json");
            Assert.Equal(File.ReadAllText(ServerFile("Config/v1/demo/ACM_Config.json")), get.GetResponse());
            Assert.Equal("OK", get.Status);

            ApiRequest post = new ApiRequest(server + "/apiEvent", "POST", "data=hello");
            Assert.Equal("OK", post.GetResponse());
            Assert.Equal(new[] { "/apiEvent\thello" }, Events());

            Assert.Throws<Exception>(() => new ApiRequest(server + "/apiEvent", "PUT"));
        }
    }
}
