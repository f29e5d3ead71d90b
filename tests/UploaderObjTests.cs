/*
 * Checks the IDataErrorInfo indexer of UploaderObj: a required setting that is filled gives null,
 * one that is blank or only whitespace gives a message, and an optional one gives null.
 */
using System.ComponentModel;
using WordPressUploader.IxneTra.UploaderCore;
using Xunit;

namespace WordPressUploader.Tests
{
    public class UploaderObjTests
    {
        [Fact]
        public void OnlyABlankRequiredSettingHasAnError()
        {
            IDataErrorInfo wizard = new UploaderObj { MySQLSourceHost = "db.example", FTPLocalHost = "  " };

            Assert.Null(wizard["MySQLSourceHost"]);
            Assert.NotEmpty(wizard["FTPLocalHost"]);
            Assert.NotEmpty(wizard["FTPPassword"]);
            Assert.Null(wizard["FTPRemoteInstallDirectory"]);
        }
    }
}
