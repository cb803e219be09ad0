using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.Models.FirebaseModels.SendModels;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Firestore;
using Plugin.Firebase.Storage;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static Zalnevan.Core.Enums;
using Source = Plugin.Firebase.Firestore.Source;

namespace Zalnevan.Core.Connectors
{
    public class FirebaseConnector
    {

        private const string CHANNEL_ATTACHMENTS_PATH = "channel_attachments";

        /// <summary>
        /// Batch that takes new operations. It is null before the first queued operation and again
        /// after CommitAllWrites.
        /// </summary>
        IWriteBatch currentBatch;
        /// <summary>
        /// Number of operations in currentBatch. Once it reaches 8, the next queued operation
        /// starts a new batch.
        /// </summary>
        int counter = 0;
        /// <summary>
        /// Full batches waiting to be committed, kept in the order they were filled.
        /// CommitAllWrites removes each one after it commits, so a batch that failed stays here.
        /// </summary>
        readonly List<IWriteBatch> batches = new List<IWriteBatch>();

        /// <summary>
        /// All queue state lives in the instance fields above, so each instance keeps its own
        /// separate queue, and the static members share none of it.
        /// </summary>
        public FirebaseConnector()
        {

        }
        /// <summary>
        /// Prepares currentBatch for one more operation and runs before every queued operation.
        /// When counter has reached 8, the full batch moves into batches and a new one starts, so
        /// no batch holds more than eight operations. Example: 20 queued writes give two parked
        /// batches of eight and a current batch of four.
        /// </summary>
        private void ManageCurrentBatch()
        {
            if (currentBatch == null)
            {
                currentBatch = NewBatchWrite();
                counter = 0;
            }
            else
            {
                // The Add methods increase counter only after this check, so the roll-over happens
                // when the ninth operation arrives, not right after the eighth.
                if (counter >= 8)
                {
                    batches.Add(currentBatch);
                    counter = 0;
                    currentBatch = NewBatchWrite();
                }
            }
        }
        /// <summary>
        /// Queues a full set of obj at path; nothing reaches the server until CommitAllWrites runs.
        /// When no user is signed in, the call is dropped with no error and no result.
        /// </summary>
        public void AddWrite(string path, BaseFirebaseObject obj)
        {
            if (IsUserLogged())
            {
                ManageCurrentBatch();
                // GetDocumentReference also returns null when GetDocument throws, and the sign-in
                // check above does not cover that case.
                IDocumentReference documentRef = GetDocumentReference(path);
                currentBatch.SetData(documentRef, obj);
                // The count goes up only after the operation is in the batch, so the next
                // ManageCurrentBatch call sees a size that includes it.
                counter = counter + 1;
            }
        }
        /// <summary>
        /// Queues a change to only the listed fields and leaves the document's other fields as they
        /// are. Firestore rejects an update to a document that does not exist, and that makes the
        /// whole batch fail when it is committed.
        /// </summary>
        public void AddUpdate(string path, Dictionary<object, object> obj)
        {
            if (IsUserLogged())
            {
                ManageCurrentBatch();
                IDocumentReference documentRef = GetDocumentReference(path);
                currentBatch.UpdateData(documentRef, obj);
                counter = counter + 1;
            }
        }
        /// <summary>
        /// Queues a document delete, which counts toward the eight-per-batch limit like any other
        /// operation.
        /// </summary>
        public void AddDelete(string path)
        {
            if (IsUserLogged())
            {
                ManageCurrentBatch();
                IDocumentReference documentRef = GetDocumentReference(path);
                currentBatch.DeleteDocument(documentRef);
                counter = counter + 1;
            }
        }
        /// <summary>
        /// Commits the queued batches one at a time, in order. It returns true only when every
        /// queued batch committed. It returns false when no user is signed in (the queue is left
        /// unchanged), when nothing was queued, or when a commit threw.
        /// </summary>
        public async Task<bool> CommitAllWrites()
        {
            if (IsUserLogged())
            {
                // A current batch with a count of zero holds no operations, so it is dropped
                // instead of committed.
                if (counter > 0 && currentBatch != null)
                {
                    batches.Add(currentBatch);
                }
                // Clearing currentBatch makes the next Add call create a new batch and reset
                // counter to zero.
                currentBatch = null;
                if (batches.Count > 0)
                {
                    try
                    {
                        // Each committed batch leaves the list and the next write starts a new
                        // batch, so calling this again commits only what was queued since.
                        foreach (var batch in batches.ToList())
                        {
                            // When a commit throws, the loop stops. Batches that already committed
                            // have been removed, and the failed batch plus every later one stay
                            // queued for the next call.
                            await batch.CommitAsync();
                            batches.Remove(batch);
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        SentryManager.CaptureException(ex);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the signed-in Firebase user match account. With no current user, it signs in with
        /// the account's custom token. If the current user's Uid equals account.Guid, that user is
        /// returned. If another user is signed in, it signs out and retries once with secondTry set
        /// to true, which ends the recursion if the mismatch persists. It returns null for a null
        /// or signed-out account, a second mismatch, or any exception, which is reported.
        /// </summary>
        public static async Task<IFirebaseUser> LogUser(ZalnevanAccount account, bool secondTry = false)
        {
            try
            {
                if (account != null && account.isAccountLogged())
                {
                    if (CrossFirebaseAuth.Current.CurrentUser == null)
                    {
                        return await CrossFirebaseAuth.Current.SignInWithCustomTokenAsync(account.FirebaseToken);
                    }
                    else if (CrossFirebaseAuth.Current.CurrentUser.Uid.Equals(account.Guid))
                    {
                        return await Task.FromResult(CrossFirebaseAuth.Current.CurrentUser);
                    }
                    else
                    {
                        if (!secondTry)
                        {
                            await LogoutCurrentUser();
                            return await LogUser(account, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SentryManager.CaptureException(ex);
            }
            return null;
        }

        /// <summary>
        /// Signs out only when someone is signed in; otherwise it returns a completed task, so
        /// callers can always await the result.
        /// </summary>
        public static Task LogoutCurrentUser()
        {
            if (CrossFirebaseAuth.Current.CurrentUser != null)
            {
                return CrossFirebaseAuth.Current.SignOutAsync();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// This check is the sign-in gate used throughout the class, and it only looks at whether
        /// Firebase currently has a user.
        /// </summary>
        public static bool IsUserLogged()
        {
            return CrossFirebaseAuth.Current.CurrentUser != null;
        }

        /// <summary>
        /// Returns null when no user is signed in or when GetDocument throws. Unlike the other
        /// members, it swallows that exception without reporting it.
        /// </summary>
        public static IDocumentReference GetDocumentReference(string documentPath)
        {
            if (IsUserLogged())
            {
                try
                {
                    return CrossFirebaseFirestore.Current.GetDocument(documentPath);
                }
                catch (Exception ex)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Reads every document in the collection at path once. A document that fails to convert is
        /// reported and skipped, so one bad document does not lose the others. Null means no user
        /// was signed in or the query failed; an empty list means the collection has no documents.
        /// </summary>
        public static async Task<List<GroupChannel>> ReadGroupChannels(string path)
        {
            if (IsUserLogged())
            {
                try
                {
                    // Source.Default lets Firestore read from the server and fall back to its
                    // local cache when the server cannot be reached.
                    var channels = await CrossFirebaseFirestore.Current.GetCollection(path).GetDocumentsAsync<GroupChannel>(Source.Default);
                    List<GroupChannel> listOfChannels = new List<GroupChannel>();
                    foreach (var document in channels.Documents)
                    {
                        try
                        {
                            var channel = document.Data;
                            channel.EnsureGuid(document.Reference);
                            listOfChannels.Add(channel);
                        }
                        catch (Exception e)
                        {
                            SentryManager.CaptureException(e);
                        }
                    }
                    return listOfChannels;
                }
                catch (Exception ex)
                {
                    SentryManager.CaptureException(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same read pattern as ReadGroupChannels for Attachment documents: null when
        /// no user is signed in or the query fails, an empty list for an empty collection, and bad
        /// documents reported and skipped.
        /// </summary>
        public static async Task<List<Attachment>> ReadAttachments(string path)
        {
            if (IsUserLogged())
            {
                try
                {
                    var attachments = await CrossFirebaseFirestore.Current.GetCollection(path).GetDocumentsAsync<Attachment>(Source.Default);
                    List<Attachment> listAttach = new List<Attachment>();
                    foreach (var document in attachments.Documents)
                    {
                        try
                        {
                            var attach = document.Data;
                            attach.EnsureGuid(document.Reference);
                            listAttach.Add(attach);
                        }
                        catch (Exception e)
                        {
                            SentryManager.CaptureException(e);
                        }
                    }
                    return listAttach;
                }
                catch (Exception ex)
                {
                    SentryManager.CaptureException(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same read pattern for Member documents, with the same meaning of a null
        /// result versus an empty list.
        /// </summary>
        public static async Task<List<Member>> ReadMembers(string path)
        {
            if (IsUserLogged())
            {
                try
                {
                    var attachments = await CrossFirebaseFirestore.Current.GetCollection(path).GetDocumentsAsync<Member>(Source.Default);
                    List<Member> listAttach = new List<Member>();
                    foreach (var document in attachments.Documents)
                    {
                        try
                        {
                            var attach = document.Data;
                            attach.EnsureGuid(document.Reference);
                            listAttach.Add(attach);
                        }
                        catch (Exception e)
                        {
                            SentryManager.CaptureException(e);
                        }
                    }
                    return listAttach;
                }
                catch (Exception ex)
                {
                    SentryManager.CaptureException(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Exactly one of success or failed is invoked. A missing document is not treated as
        /// failure here; the snapshot's data (default when there is no document) is passed to success.
        /// </summary>
        public static async Task ReadDocument<T>(string path, Action<T> success, Action<string> failed)
        {
            // Both outcomes come back through the callbacks. The returned task only shows that one
            // of them has run, and it carries no result.
            if (IsUserLogged())
            {
                    try
                    {
                        T document = (await CrossFirebaseFirestore.Current.GetDocument(path).GetDocumentSnapshotAsync<T>(Source.Default)).Data;
                        success(document);
                    }
                    catch (Exception ex)
                    {
                        // Only the exception's message reaches the caller, and nothing is reported
                        // to Sentry from this method.
                        failed(ex.Message);
                    }
            }
            else
            {
                failed("USER IS NOT LOGGED!!!!");
            }
        }

        /// <summary>
        /// Listens to the documents at path whose disabled field equals false. For each snapshot,
        /// it calls changes with added, modified and removed lists. A list is null, not empty, when
        /// the snapshot has no change of that kind, and changes is not called when all three are
        /// null. Dispose the returned handle to stop listening; null comes back when no user is
        /// signed in and no listener was attached.
        /// </summary>
        public static IDisposable ObserveMemberChannelsCollection(string path, Action<List<MemberChannel>, List<MemberChannel>, List<MemberChannel>> changes)
        {
            if (IsUserLogged())
            {
                // A document whose disabled field becomes true leaves the filtered query, so it
                // shows up in the removed list.
                return CrossFirebaseFirestore.Current
               .GetCollection(path).WhereEqualsTo("disabled", false).AddSnapshotListener<MemberChannel>(snapshot =>
               {
                   if (snapshot != null)
                   {
                       List<MemberChannel> added = null, modified = null, removed = null;
                       foreach (var item in snapshot.DocumentChanges)
                       {
                           try
                           {
                               var firebaseObj = item.DocumentSnapshot.Data;
                               firebaseObj.EnsureGuid(item.DocumentSnapshot.Reference);
                               switch (item.ChangeType)
                               {
                                   case DocumentChangeType.Added:
                                       if (added == null)
                                           added = new List<MemberChannel>();
                                       added.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Modified:
                                       if (modified == null)
                                           modified = new List<MemberChannel>();
                                       modified.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Removed:
                                       if (removed == null)
                                           removed = new List<MemberChannel>();
                                       removed.Add(firebaseObj);
                                       break;
                               }
                           }
                           catch (Exception e)
                           {
                               // Records the failing document's path and the current account
                               // before reporting, so the Sentry event shows which document failed
                               // to convert. The rest of the snapshot is still processed.
                               SentryManager.SetFirebasePath(item.DocumentSnapshot.Reference.Path, AccountManager.SharedInstance().CurrentAccount());
                               SentryManager.CaptureException(e);
                           }
                       }
                       if (added != null || modified != null || removed != null)
                       {
                           changes(added, modified, removed);
                       }
                   }
               }, ex =>
               {
                   // Listener errors are only reported; changes is not called for them.
                   SentryManager.CaptureException(ex);
               }, false);
            }
            return null;
        }


        /// <summary>
        /// Works the same way as ObserveMemberChannelsCollection, but for GroupChannel documents:
        /// the same disabled filter, null lists for kinds with no change, and no call when nothing
        /// changed.
        /// </summary>
        public static IDisposable ObserveGroupChannelsCollection(string path, Action<List<GroupChannel>, List<GroupChannel>, List<GroupChannel>> changes)
        {
            if (IsUserLogged())
            {
                return CrossFirebaseFirestore.Current
               .GetCollection(path).WhereEqualsTo("disabled", false).AddSnapshotListener<GroupChannel>(snapshot =>
               {
                   if (snapshot != null)
                   {
                       List<GroupChannel> added = null, modified = null, removed = null;
                       foreach (var item in snapshot.DocumentChanges)
                       {
                           try
                           {
                               var firebaseObj = item.DocumentSnapshot.Data;
                               firebaseObj.EnsureGuid(item.DocumentSnapshot.Reference);
                               switch (item.ChangeType)
                               {
                                   case DocumentChangeType.Added:
                                       if (added == null)
                                           added = new List<GroupChannel>();
                                       added.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Modified:
                                       if (modified == null)
                                           modified = new List<GroupChannel>();
                                       modified.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Removed:
                                       if (removed == null)
                                           removed = new List<GroupChannel>();
                                       removed.Add(firebaseObj);
                                       break;
                               }
                           }
                           catch (Exception e)
                           {
                               SentryManager.SetFirebasePath(item.DocumentSnapshot.Reference.Path, AccountManager.SharedInstance().CurrentAccount());
                               SentryManager.CaptureException(e);
                           }
                       }
                       if (added != null || modified != null || removed != null)
                       {
                           changes(added, modified, removed);
                       }
                   }
               }, ex =>
               {
                   SentryManager.CaptureException(ex);
               }, false);
            }
            return null;
        }

        /// <summary>
        /// Uses the same snapshot-to-lists pattern for Member documents, but with no disabled
        /// filter, so every document in the collection is reported.
        /// </summary>
        public static IDisposable ObserveMemberCollection(string path, Action<List<Member>, List<Member>, List<Member>> changes)
        {
            if (IsUserLogged())
            {
                return CrossFirebaseFirestore.Current
               .GetCollection(path).AddSnapshotListener<Member>(snapshot =>
               {
                   if (snapshot != null)
                   {
                       List<Member> added = null, modified = null, removed = null;
                       foreach (var item in snapshot.DocumentChanges)
                       {
                           try
                           {
                               var firebaseObj = item.DocumentSnapshot.Data;
                               firebaseObj.EnsureGuid(item.DocumentSnapshot.Reference);
                               switch (item.ChangeType)
                               {
                                   case DocumentChangeType.Added:
                                       if (added == null)
                                           added = new List<Member>();
                                       added.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Modified:
                                       if (modified == null)
                                           modified = new List<Member>();
                                       modified.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Removed:
                                       if (removed == null)
                                           removed = new List<Member>();
                                       removed.Add(firebaseObj);
                                       break;
                               }
                           }
                           catch (Exception e)
                           {
                               SentryManager.SetFirebasePath(item.DocumentSnapshot.Reference.Path, AccountManager.SharedInstance().CurrentAccount());
                               SentryManager.CaptureException(e);
                           }
                       }
                       if (added != null || modified != null || removed != null)
                       {
                           changes(added, modified, removed);
                       }
                   }
               }, ex =>
               {
                   SentryManager.CaptureException(ex);
               }, false);
            }
            return null;
        }
        /// <summary>
        /// Pages through the messages at path ordered by date, newest first, because true asks for
        /// descending order. With the default lastDoc of -1, the listener covers the 50 newest
        /// messages. Any other value is used as a date cursor, and the listener covers the 30 older
        /// messages that follow it. Example: passing the date of the oldest message on screen
        /// listens to the next 30 older ones.
        /// </summary>
        public static IDisposable ObserveMessageCollection(string path, Action<List<ChatMessage>, List<ChatMessage>, List<ChatMessage>> changes, long lastDoc = -1)
        {
            if (IsUserLogged())
            {
                IQuery query = CrossFirebaseFirestore.Current.GetCollection(path);
                query = query.OrderBy("date", true);
                // The value -1 marks the first page, so a real date of -1 cannot be used as a
                // cursor.
                if (lastDoc != -1)
                {
                    // StartingAfter skips messages whose date equals lastDoc exactly, and moves on
                    // to the first later entry in the descending order.
                    query = query.StartingAfter(lastDoc);
                    query = query.LimitedTo(30);
                }
                else
                {
                    query = query.LimitedTo(50);
                }
                return query.AddSnapshotListener<ChatMessage>(snapshot =>
               {
                   if (snapshot != null)
                   {
                       List<ChatMessage> added = null, modified = null, removed = null;
                       foreach (var item in snapshot.DocumentChanges)
                       {
                           try
                           {
                               var firebaseObj = item.DocumentSnapshot.Data;
                               firebaseObj.EnsureGuid(item.DocumentSnapshot.Reference);
                               switch (item.ChangeType)
                               {
                                   case DocumentChangeType.Added:
                                       if (added == null)
                                           added = new List<ChatMessage>();
                                       added.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Modified:
                                       if (modified == null)
                                           modified = new List<ChatMessage>();
                                       modified.Add(firebaseObj);
                                       break;
                                   case DocumentChangeType.Removed:
                                       if (removed == null)
                                           removed = new List<ChatMessage>();
                                       removed.Add(firebaseObj);
                                       break;
                               }
                           }
                           catch (Exception e)
                           {
                               SentryManager.SetFirebasePath(item.DocumentSnapshot.Reference.Path, AccountManager.SharedInstance().CurrentAccount());
                               SentryManager.CaptureException(e);
                           }
                       }
                       if (added != null || modified != null || removed != null)
                       {
                           changes(added, modified, removed);
                       }
                   }
               }, ex =>
               {
                   SentryManager.CaptureException(ex);
               }, false);
            }
            return null;
        }


        public static async Task<BaseFirebaseObject> UploadOneAttachment(Document doc, string channelGuid)
        {
            if (IsUserLogged())
            {
                try
                {
                    IStorageReference root = CrossFirebaseStorage.Current.GetRootReference();
                    string pathToUpload = FirebasePathBuild(new[] { CHANNEL_ATTACHMENTS_PATH, channelGuid, doc.GetDocumentName() });

                    StorageMetadata metadata = new StorageMetadata(contentType: doc.GetContentType());

                    var storageRef = root.GetChild(pathToUpload);
                    // The location is built from the bucket and path before the upload runs, but
                    // it is only used after PutBytes has completed.
                    var storagePathDownload = GetStorageFileUrl(storageRef.Bucket, pathToUpload);
                    await storageRef.PutBytes(doc.ByteArray, metadata).AwaitAsync();

                    BaseFirebaseObject firebaseObject = null;
                    if (doc.IsImage())
                    {
                        var resized = App.ImageResizeService.ResizeImage(doc.ByteArray);
                        string pathToUploadThumbnail = FirebasePathBuild(new[] { CHANNEL_ATTACHMENTS_PATH, channelGuid, doc.GetThumbnailName() });
                        root = CrossFirebaseStorage.Current.GetRootReference();
                        // The thumbnail goes next to the original file, in the same channel
                        // folder, under a separate name.
                        var storageRefThumbnail = root.GetChild(pathToUploadThumbnail);
                        var storagePathDownloadThumbnail = GetStorageFileUrl(storageRef.Bucket, pathToUploadThumbnail);
                        // The thumbnail reuses the original's metadata, so it carries the original
                        // document's content type. If this upload throws, the method returns null
                        // even though the full-size file has already been uploaded.
                        await storageRefThumbnail.PutBytes(resized, metadata).AwaitAsync();
                        firebaseObject = new ImageAttachment(doc, storagePathDownload, storagePathDownloadThumbnail);
                    }
                    else
                    {
                        firebaseObject = new DocumentAttachment(doc, GetStorageFileUrl(storageRef.Bucket, pathToUpload));
                    }
                    return firebaseObject;
                }
                catch (Exception ex)
                {
                    SentryManager.CaptureException(ex);
                }
            }
            return null;
        }

        private static string GetStorageFileUrl(string bucket, string filePath)
        {
            return "gs://" + bucket + "/" + filePath;
        }

        public static async Task<WSStringResponse> GetDownloadUrlFromStorage(string filePath)
        {
            string stringResponse = null;
            WSConnectorResult result = WSConnectorResult.SUCCESS;
            try
            {
                if (IsUserLogged())
                {
                    stringResponse = await CrossFirebaseStorage.Current.GetReferenceFromUrl(filePath).GetDownloadUrlAsync();
                }
                else
                {
                    result = WSConnectorResult.CEREDENTIALS_UNATHORIZED;
                }
            }
            catch (Exception e)
            {
                CaptureException(e);
                result = WSConnectorResult.EXCEPTION;
            }
            return new WSStringResponse(stringResponse, result);
        }

        /// <summary>
        /// Joins the parts with "/" and does nothing else to them. For example, ("a","b","c") gives
        /// "a/b/c", a single part comes back unchanged, and an empty array gives an empty string.
        /// Slashes inside parts and empty parts are kept, so ("a","","b") gives "a//b".
        /// </summary>
        public static string FirebasePathBuild(params string[] parts)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append("/")
                      .Append(parts[i]);
                    continue;
                }
                sb.Append(parts[0]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates a new empty batch; ManageCurrentBatch calls this whenever it starts a batch for
        /// the queue.
        /// </summary>
        public static IWriteBatch NewBatchWrite()
        {
            return CrossFirebaseFirestore.Current.CreateBatch();
        }

        /// <summary>
        /// Local shortcut to SentryManager.CaptureException, which GetDownloadUrlFromStorage uses
        /// to report its failures.
        /// </summary>
        static void CaptureException(Exception ex)
        {
            SentryManager.CaptureException(ex);
        }
    }
}
