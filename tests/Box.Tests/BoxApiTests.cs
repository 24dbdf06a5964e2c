using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Exceptions;
using PluginCommon.Utils;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;

namespace Box.Tests
{
    [Collection(nameof(BoxServiceFixture))]
    public sealed class BoxApiTests
    {
        private readonly string _path = BoxServiceFixture.NewPreferencesPath();

        [Fact]
        public async Task SharesASmallFile()
        {
            var boxApi = await SignInAsync();
            var bytes = new byte[] { 1, 2, 3 };
            var file = await UploadAsync(boxApi, "Small.txt", bytes, new Progress(), CancellationToken.None);
            Assert.Equal(bytes, await DownloadAsync(await boxApi.CreateSharedLinkAsync(file.Id)));

            Assert.Equal(file.Id, (await boxApi.DoesFileExistAsync("SMALL.TXT", "0")).Id);
            Assert.Null(await boxApi.DoesFileExistAsync("Other.txt", "0"));
            Assert.True(await boxApi.DeleteFileAsync(file.Id));
            Assert.Null(await boxApi.DoesFileExistAsync("Small.txt", "0"));
        }

        [Fact]
        public async Task SharesALargeFileThroughAnUploadSession()
        {
            var boxApi = await SignInAsync();
            var bytes = new byte[20000001];
            new Random(1).NextBytes(bytes);
            var progress = new Progress();
            var file = await UploadAsync(boxApi, "Large.bin", bytes, progress, CancellationToken.None);

            Assert.Equal(bytes, await DownloadAsync(await boxApi.CreateSharedLinkAsync(file.Id)));
            Assert.True(progress.Reports.Count > 1);
            Assert.Equal(progress.Reports.OrderBy(percent => percent), progress.Reports);
            Assert.InRange(progress.Reports.First(), 0, 95);
            Assert.Equal(95, progress.Reports.Last());
        }

        [Fact]
        public async Task CancelDuringALargeUploadLeavesNoFile()
        {
            var boxApi = await SignInAsync();
            var cancel = new CancellationTokenSource();
            var progress = new Progress { OnReport = cancel.Cancel };
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                UploadAsync(boxApi, "Cancelled.bin", new byte[20000001], progress, cancel.Token));

            Assert.Single(progress.Reports);
            Assert.Null(await boxApi.DoesFileExistAsync("Cancelled.bin", "0"));
        }

        [Fact]
        public async Task SelectsTheTechSmithFolderAndListsFolders()
        {
            var boxApi = await SignInAsync();
            Assert.True(await boxApi.CreateAndSelectTechsmithFolderAsync());
            var selected = new PreferencesManager<Preferences>(_path).Preferences.UploadFolderId;
            Assert.Equal("TechSmith", new PreferencesManager<Preferences>(_path).Preferences.UploadFolderName);
            Assert.True(await boxApi.CreateAndSelectTechsmithFolderAsync());
            Assert.Equal(selected, new PreferencesManager<Preferences>(_path).Preferences.UploadFolderId);

            await UploadAsync(boxApi, "TechSmith.txt", new byte[] { 1 }, new Progress(), CancellationToken.None);
            var folders = await new BoxImportManager(boxApi).GetChildFoldersAsync("0");
            Assert.Equal(selected, folders.Single(folder => folder.Name == "TechSmith").Id);
            Assert.DoesNotContain(folders, folder => folder.Name == "TechSmith.txt");
            await Assert.ThrowsAsync<BoxException>(() => boxApi.GetBoxFolderAsync("999999"));
        }

        private async Task<BoxApi> SignInAsync()
        {
            var prefManager = new PreferencesManager<Preferences>(_path);
            return new BoxApi(await BoxServiceFixture.SignInAsync(prefManager), prefManager);
        }

        private static Task<V2.Models.BoxFile> UploadAsync(BoxApi boxApi, string fileName, byte[] bytes, Progress progress, CancellationToken token)
        {
            return boxApi.UploadFileAsync(new FileMetadata(), new MemoryStream(bytes), fileName, "0", progress, token);
        }

        private static async Task<byte[]> DownloadAsync(string url)
        {
            using (var http = new HttpClient())
            {
                return await http.GetByteArrayAsync(url);
            }
        }

        private sealed class Progress : IOutputListener
        {
            public List<int> Reports { get; } = new List<int>();
            public Action OnReport { get; set; } = () => { };

            public void ReportOutputProgress(int percentComplete, int stage)
            {
                Reports.Add(percentComplete);
                OnReport();
            }
        }
    }
}
