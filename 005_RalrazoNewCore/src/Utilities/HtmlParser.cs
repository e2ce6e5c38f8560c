/*
 * Turns HTML pages into view-model objects for two activity feeds, a notifications payload and a
 * settings map, using HtmlAgilityPack to walk the DOM and string or regex work to clean text.
 * ParseNewsFeed and ParseFollowingNewsFeed scan ul and li elements and pick an item parser by
 * substring matches on the class attribute. They then attach the caller's hashtag and username
 * commands to each item. The item parsers share small helpers that read a username or media id
 * from an anchor's href query string, an image URL from a child img, and a timestamp from a child
 * carrying a data-timestamp attribute. ParseNotifications finds a JSON object embedded after the
 * last script tag, deserializes it with Json.NET, and raises NotificationsParsed on a lazily
 * created singleton. Every method is static; the singleton exists only to own that event.
 */
using HtmlAgilityPack;
using Ralrazo.NewCore.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Ralrazo.NewCore.Utilities {
    public class HtmlParser {

        /// <summary>
        /// Subscribers must attach through HtmlParserInstance, because the public
        /// ParseNotifications raises this only on that singleton, and only when a payload was
        /// found.
        /// </summary>
        public EventHandler<NotificationsParsedEventArgs> NotificationsParsed;

        /// <summary>
        /// Holds three groups of values: class-name fragments matched with Contains against ul and
        /// li class attributes, query parameter names read from href values, and the keys of the
        /// dictionaries built by ParseUserThumbnailData and ParseMediaThumbnailData.
        /// </summary>
        static class HtmlParsingConstants {
            public const string LikeActivityClass = "like-activity";
            public const string CommentActivityClass = "comment-activity";
            public const string FollowActivityClass = "follow-activity";
            public const string FriendRequestClass = "friend-requests";
            public const string MentionActivityClass = "mention-activity";
            public const string FbContactJoinedActivityClass = "fb-contact-joined-activity";
            public const string TaggedInPhotoActivityClass = "tagged-in-photo-activity";
            /// <summary>
            /// Used as an attribute name, not a class value: ParseTimestampString picks the first
            /// child element that has a data-timestamp attribute.
            /// </summary>
            public const string DataTimestampClass = "data-timestamp";

            public const string IdQueryParameter = "id";
            public const string UsernameQueryParameter = "username";

            public const string MediaIdKey = "media_id";
            public const string ImageUrlKey = "image_url";
            public const string UsernameKey = "username";
            public const string ProfilePictureUrlKey = "profile_picture_url";
        }

        /// <summary>
        /// Lazy&lt;T&gt; with the default constructor is thread-safe, so concurrent first accesses
        /// still create a single instance, and every subscriber shares that instance.
        /// </summary>
        static readonly Lazy<HtmlParser> LazyInstance = new Lazy<HtmlParser>(() => new HtmlParser());
        public static HtmlParser HtmlParserInstance { get { return LazyInstance.Value; } }

        /// <summary>
        /// Returns null when the page carries no toast payload. The event fires only for a non-null
        /// result and only if a handler is attached.
        /// </summary>
        public static Notifications ParseNotifications(string html) {
            var notifications = CheckAndParseNotifications(html);
            if (notifications != null && HtmlParserInstance.NotificationsParsed != null)
                HtmlParserInstance.NotificationsParsed(HtmlParserInstance, new NotificationsParsedEventArgs { Notifications = notifications });

            return notifications;
        }

        public static ObservableCollection<NewsFeedItem> ParseNewsFeed(string html, ICommand hashTagCommand, ICommand usernameCommand) {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);

            var newsFeedItems = new ObservableCollection<NewsFeedItem>();

            // Descendants is recursive, so nested lists are visited too, and li elements are
            // collected from every level below each ul.
            foreach (var ulNode in htmlDoc.DocumentNode.Descendants("ul")) {
                // Inside a friend-requests list, every li that has any class attribute becomes a
                // follow request, whatever that class contains; li elements without a class are
                // skipped.
                if (ulNode.Attributes["class"] != null && ulNode.Attributes["class"].Value.Contains(HtmlParsingConstants.FriendRequestClass)) {
                    foreach (var liNode in ulNode.Descendants("li")) {
                        var className = liNode.Attributes["class"] != null ? liNode.Attributes["class"].Value : null;
                        if (className != null) {
                            var newsFeedItem = ParseFollowRequest(liNode);
                            // Follow requests get both commands even though ParseFollowRequest
                            // fills in only user data.
                            newsFeedItem.HashTagCommand = hashTagCommand;
                            newsFeedItem.UserNameCommand = usernameCommand;
                            newsFeedItems.Add(newsFeedItem);
                        }
                    }
                } else {
                    foreach (var liNode in ulNode.Descendants("li")) {
                        var className = liNode.Attributes["class"] != null ? liNode.Attributes["class"].Value : null;
                        if (className != null) {
                            NewsFeedItem newsFeedItem = null;
                            // The checks run in this order and the first substring hit wins, so an
                            // li whose class contains both like-activity and comment-activity is
                            // parsed as a like. A class matching none of them leaves newsFeedItem
                            // null, and the li is dropped.
                            if (className.Contains(HtmlParsingConstants.LikeActivityClass)) {
                                newsFeedItem = ParseLikeActivity(liNode);
                            } else if (className.Contains(HtmlParsingConstants.CommentActivityClass)) {
                                newsFeedItem = ParseCommentActivity(liNode);
                            } else if (className.Contains(HtmlParsingConstants.FollowActivityClass)) {
                                newsFeedItem = ParseFollowingActivity(liNode);
                            } else if (className.Contains(HtmlParsingConstants.MentionActivityClass)) {
                                newsFeedItem = ParseMentionActivity(liNode);
                            } else if (className.Contains(HtmlParsingConstants.FbContactJoinedActivityClass)) {
                                newsFeedItem = ParseFbContactJoinedActivity(liNode);
                            } else if (className.Contains(HtmlParsingConstants.TaggedInPhotoActivityClass)) {
                                newsFeedItem = ParseTaggedInPhotoActivity(liNode);
                            }

                            if (newsFeedItem != null) {
                                newsFeedItem.HashTagCommand = hashTagCommand;
                                newsFeedItem.UserNameCommand = usernameCommand;
                                newsFeedItems.Add(newsFeedItem);
                            }
                        }
                    }
                }
            }

            // Puts a separator between the leading follow requests and the first other item.
            // Example: [request, request, like] gives index 2, so the line item lands just before
            // the like. An index of 0 (the list starts with a non-request) or -1 (only requests,
            // or empty) inserts nothing.
            var indexOfFirstNonRequest = FindFirstNonRequest(newsFeedItems);
            if (indexOfFirstNonRequest > 0) {
                var lineFeedItem = new LineFeedItem();
                newsFeedItems.Insert(indexOfFirstNonRequest, lineFeedItem);
            }

            // Guarantees a non-empty collection: with no recognised li the caller gets a single
            // EmptyFeedItem. This runs after the separator step, so the placeholder is never
            // preceded by a line item.
            if (newsFeedItems.Count == 0)
                newsFeedItems.Add(new EmptyFeedItem());

            return newsFeedItems;
        }

        /// <summary>
        /// The parameter order is username command first, hashtag command second, the reverse of
        /// ParseNewsFeed.
        /// </summary>
        public static List<FollowingNewsFeedItem> ParseFollowingNewsFeed(string html, ICommand usernameCommand, ICommand hashTagCommand) {
            var htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.LoadHtml(html);

            var newsFeedItems = new List<FollowingNewsFeedItem>();

            foreach (var ulNode in htmlDoc.DocumentNode.Descendants("ul")) {
                // Equals, not Contains: only a ul whose class is exactly first-page is read. Only
                // its direct li children are walked, so lists nested inside an item are left to
                // the item parsers.
                if (ulNode.Attributes["class"] != null && ulNode.Attributes["class"].Value.Equals("first-page")) {
                    foreach (var node in ulNode.ChildNodes) {
                        if (node.Name.Equals("li")) {
                            // The order decides the item type: has-grid first, then follow, then
                            // the no-photo plus no-avatar pair, then any comment span inside the
                            // li. The has-grid and follow checks are substring matches, so a class
                            // such as following also takes the follow branch.
                            if (node.Attributes["class"] != null && node.Attributes["class"].Value.Contains("has-grid")) {
                                var gridItem = ParseHasGridFollowingNews(node);
                                gridItem.UserNameCommand = usernameCommand;
                                newsFeedItems.Add(gridItem);
                            } else if (node.Attributes["class"] != null && node.Attributes["class"].Value.Contains("follow")) {
                                var followingItem = ParseUserFollowNews(node);
                                followingItem.UserNameCommand = usernameCommand;
                                newsFeedItems.Add(followingItem);
                            } else if (node.Attributes["class"] != null && node.Attributes["class"].Value.Contains("no-photo") && node.Attributes["class"].Value.Contains("no-avatar")) {
                                // This placeholder gets no commands because it carries no user
                                // data.
                                newsFeedItems.Add(new EmptyFollowNewsFeedItem());
                            } else if (IsComment(node)) {
                                var commentFollowingItme = ParseCommentFollowingNews(node);
                                commentFollowingItme.UserNameCommand = usernameCommand;
                                commentFollowingItme.HashTagCommand = hashTagCommand;
                                newsFeedItems.Add(commentFollowingItme);
                            } else {
                                // Fallback: any li not matched above, including one with no class
                                // at all, becomes a single-like item, so every li child of the
                                // first-page list yields exactly one entry.
                                var singleLikeFollowingItem = ParseSingleLikeFollowingNews(node);
                                singleLikeFollowingItem.UserNameCommand = usernameCommand;
                                newsFeedItems.Add(singleLikeFollowingItem);
                            }
                        }
                    }
                }
            }
            return newsFeedItems;
        }

        /// <summary>
        /// Searches all descendant spans, not just direct children, so a comment class nested
        /// anywhere in the li classifies it as a comment.
        /// </summary>
        static bool IsComment(HtmlNode node) {
            return node.Descendants("span").Any(child => child.Attributes["class"] != null && child.Attributes["class"].Value.Contains("comment"));
        }

        /// <summary>
        /// Reads only the direct span children. Each span takes the first role its class contains,
        /// in the order avatar, description, timestamp, and a later span with the same role
        /// overwrites earlier values.
        /// </summary>
        static UserFollowingNewsItem ParseUserFollowNews(HtmlNode liNode) {
            var userFollow = new UserFollowingNewsItem();
            foreach (var spanNode in liNode.ChildNodes) {
                if (spanNode.Name.Equals("span")) {
                    var spanAttribute = spanNode.Attributes["class"];
                    if (spanAttribute != null) {
                        if (spanAttribute.Value.Contains("avatar")) {
                            var username = ParseUsernameFromHtml(spanNode);
                            var imageUri = ParseImageUri(spanNode);
                            userFollow.UserName = username;
                            userFollow.AvatarUri = imageUri;
                        } else if (spanAttribute.Value.Contains("description")) {
                            // The markup is trimmed before tags are stripped, so whitespace left
                            // by removed tags stays in Description. Example: '<span
                            // class="username">bob</span> started following you' becomes '@bob
                            // started following you'.
                            string innerHtml = spanNode.InnerHtml;
                            innerHtml = innerHtml.Trim();
                            string removedAnchorTag = AddAtsToUserNames(innerHtml);
                            removedAnchorTag = StripHtmlTags(removedAnchorTag);
                            userFollow.Description = removedAnchorTag;
                        } else if (spanAttribute.Value.Contains("timestamp")) {
                            userFollow.TimestampString = spanNode.InnerText;
                        }
                    }
                }
            }
            return userFollow;
        }

        /// <summary>
        /// Uses the same span walk as ParseUserFollowNews with two extra roles: a comment span
        /// supplies the comment text, and a photo span supplies its first thumbnail as the
        /// commented photo.
        /// </summary>
        static CommentFollowingItem ParseCommentFollowingNews(HtmlNode liNode) {
            var commentFollowing = new CommentFollowingItem();
            foreach (var spanNode in liNode.ChildNodes) {
                if (spanNode.Name.Equals("span")) {
                    var spanAttribute = spanNode.Attributes["class"];
                    if (spanAttribute != null) {
                        if (spanAttribute.Value.Contains("avatar")) {
                            var username = ParseUsernameFromHtml(spanNode);
                            var imageUri = ParseImageUri(spanNode);
                            commentFollowing.UserName = username;
                            commentFollowing.AvatarUri = imageUri;
                        } else if (spanAttribute.Value.Contains("description")) {
                            string innerHtml = spanNode.InnerHtml;
                            innerHtml = innerHtml.Trim();
                            string removedAnchorTag = AddAtsToUserNames(innerHtml);
                            removedAnchorTag = StripHtmlTags(removedAnchorTag);
                            commentFollowing.Description = removedAnchorTag.Trim();
                            // An avatar nested inside the description overrides any user name and
                            // avatar taken from a top-level avatar span earlier in the li. If the
                            // top-level avatar span comes later, it wins instead.
                            if (spanNode.HasChildNodes) {
                                foreach (var childNode in spanNode.ChildNodes) {
                                    var childNodAttribute = childNode.Attributes["class"];
                                    if (childNodAttribute != null && childNodAttribute.Value.Contains("avatar")) {
                                        var username = ParseUsernameFromHtml(childNode);
                                        var imageUri = ParseImageUri(childNode);
                                        commentFollowing.UserName = username;
                                        commentFollowing.AvatarUri = imageUri;
                                    }
                                }
                            }
                        } else if (spanAttribute.Value.Contains("timestamp")) {
                            commentFollowing.TimestampString = spanNode.InnerText;
                        } else if (spanAttribute.Value.Contains("comment")) {
                            var innerHtml = spanNode.InnerHtml;
                            innerHtml = innerHtml.Trim();
                            string removedAnchorTag = AddAtsToUserNames(innerHtml);
                            removedAnchorTag = StripHtmlTags(removedAnchorTag);
                            commentFollowing.CommentText = removedAnchorTag.Trim();
                        } else if (spanAttribute.Value.Contains("photo")) {
                            var photos = ParseLikePhotoList(spanNode);
                            // Leaves CommentedPhoto unset when the photo span holds no anchors.
                            if (photos != null && photos.Count > 0) {
                                commentFollowing.CommentedPhoto = photos[0];
                            }
                        }
                    }
                }
            }
            return commentFollowing;
        }

        /// <summary>
        /// Works like ParseCommentFollowingNews without the comment role; the first thumbnail in a
        /// photo span becomes LikedPhoto.
        /// </summary>
        static SingleLikeFollowingItem ParseSingleLikeFollowingNews(HtmlNode liNode) {
            var singleLike = new SingleLikeFollowingItem();
            foreach (var spanNode in liNode.ChildNodes) {
                if (spanNode.Name.Equals("span")) {
                    var spanAttribute = spanNode.Attributes["class"];
                    if (spanAttribute != null) {
                        if (spanAttribute.Value.Contains("avatar")) {
                            var username = ParseUsernameFromHtml(spanNode);
                            var imageUri = ParseImageUri(spanNode);
                            singleLike.UserName = username;
                            singleLike.AvatarUri = imageUri;
                        } else if (spanAttribute.Value.Contains("description")) {
                            string innerHtml = spanNode.InnerHtml;
                            innerHtml = innerHtml.Trim();
                            string removedAnchorTag = AddAtsToUserNames(innerHtml);
                            removedAnchorTag = StripHtmlTags(removedAnchorTag);
                            singleLike.Description = removedAnchorTag.Trim();
                            if (spanNode.HasChildNodes) {
                                foreach (var childNode in spanNode.ChildNodes) {
                                    var childNodAttribute = childNode.Attributes["class"];
                                    if (childNodAttribute != null && childNodAttribute.Value.Contains("avatar")) {
                                        var username = ParseUsernameFromHtml(childNode);
                                        var imageUri = ParseImageUri(childNode);
                                        singleLike.UserName = username;
                                        singleLike.AvatarUri = imageUri;
                                    }
                                }
                            }
                        } else if (spanAttribute.Value.Contains("timestamp")) {
                            singleLike.TimestampString = spanNode.InnerText;
                        } else if (spanAttribute.Value.Contains("photo")) {
                            var photos = ParseLikePhotoList(spanNode);
                            if (photos != null && photos.Count > 0) {
                                singleLike.LikedPhoto = photos[0];
                            }
                        }
                    }
                }
            }
            return singleLike;
        }

        /// <summary>
        /// Spans give the user, the description and the timestamp, and a direct ul child supplies
        /// the list of liked photos. If there are several ul children, the list from the last one
        /// is kept.
        /// </summary>
        static MultipleLikeFollowingItem ParseHasGridFollowingNews(HtmlNode liNode) {
            var gridItem = new MultipleLikeFollowingItem();
            foreach (var node in liNode.ChildNodes) {
                if (node.Name.Equals("span")) {
                    var spanAttribute = node.Attributes["class"];
                    if (spanAttribute != null) {
                        if (spanAttribute.Value.Contains("avatar")) {
                            var username = ParseUsernameFromHtml(node);
                            var imageUri = ParseImageUri(node);
                            gridItem.UserName = username;
                            gridItem.AvatarUri = imageUri;
                        } else if (spanAttribute.Value.Contains("description")) {
                            string innerHtml = node.InnerHtml;
                            innerHtml = innerHtml.Trim();
                            string removedAnchorTag = AddAtsToUserNames(innerHtml);
                            removedAnchorTag = StripHtmlTags(removedAnchorTag);
                            gridItem.Description = removedAnchorTag;
                        } else if (spanAttribute.Value.Contains("timestamp")) {
                            gridItem.TimestampString = node.InnerText;
                        }
                    }
                } else if (node.Name.Equals("ul")) {
                    var photoList = ParseLikePhotoList(node);
                    gridItem.LikedPhotos = photoList;
                }
            }
            return gridItem;
        }

        /// <summary>
        /// Every anchor descendant becomes one LikePhoto, in document order. Each anchor must have
        /// an href, and its image URL must be an absolute URI; otherwise the href lookup or the Uri
        /// constructor throws.
        /// </summary>
        static List<LikePhoto> ParseLikePhotoList(HtmlNode node) {
            var lstLikeMedia = new List<LikePhoto>();
            foreach (var child in node.Descendants("a")) {
                var likeMedia = new LikePhoto();
                var mediaData = ParseMediaThumbnailData(child);
                if (mediaData != null) {
                    likeMedia.MediaId = mediaData[HtmlParsingConstants.MediaIdKey];
                    likeMedia.ImageUri = new Uri(mediaData[HtmlParsingConstants.ImageUrlKey]);
                }
                lstLikeMedia.Add(likeMedia);
            }
            return lstLikeMedia;
        }

        static string AddAtsToUserNames(string innerHtml) {
            return innerHtml.Replace("<span class=\"username\">", "@");
        }

        /// <summary>
        /// Uses the href of the first anchor at any depth, because the loop returns on its first
        /// pass. The result is null when that href has no username parameter and an empty string
        /// when the span has no anchor; an anchor without href throws.
        /// </summary>
        static string ParseUsernameFromHtml(HtmlNode usernameSpan) {
            foreach (var child in usernameSpan.Descendants("a")) {
                return ParseUsername(child.Attributes["href"].Value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the first img at any depth, and its src must be an absolute URI or the Uri
        /// constructor throws. Without any img, a fixed anonymous-avatar URI is returned, so the
        /// result is never null.
        /// </summary>
        static Uri ParseImageUri(HtmlNode avatarSpan) {
            foreach (var child in avatarSpan.Descendants()) {
                if (child.Name.Equals("img")) {
                    return new Uri(child.Attributes["src"].Value);
                }
            }
            return new Uri("http://avatars.example/profiles/anonymousUser.jpg");
        }

        /// <summary>
        /// A linear scan that returns the index of the first item that is not a
        /// FollowRequestFeedItem. It returns -1 when every item is a request or the list is empty.
        /// </summary>
        static int FindFirstNonRequest(ObservableCollection<NewsFeedItem> newsFeedItems) {
            var indexOfFirstNonRequest = -1;
            for (int i = 0; i < newsFeedItems.Count; i++) {
                var newsFeedItem = newsFeedItems[i];
                if (!(newsFeedItem is FollowRequestFeedItem)) {
                    indexOfFirstNonRequest = i;
                    break;
                }
            }
            return indexOfFirstNonRequest;
        }

        /// <summary>
        /// Searches backwards for the last script opening tag, ignoring case, then forwards from it
        /// for the toast marker, so a marker placed before the last script element is not found.
        /// Returns null if either search fails.
        /// </summary>
        static Notifications CheckAndParseNotifications(string html) {
            var indexOfScriptTag = html.LastIndexOf("<script", StringComparison.OrdinalIgnoreCase);
            if (indexOfScriptTag > -1) {
                var indexOfToast = html.IndexOf("ralrazo://toast", indexOfScriptTag, StringComparison.OrdinalIgnoreCase);
                if (indexOfToast > -1) {
                    var notifications = ParseNotifications(html, indexOfToast);
                    return notifications;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the text from the first '{' after the marker to the first '}' after that brace, so
        /// the payload must be a flat JSON object. A nested object, or a '}' inside a string value,
        /// would cut the text short and make deserialization fail. Backslash-escaped quotes are
        /// turned into plain quotes so Json.NET can read the object. Example: {\"a\":1} becomes
        /// {"a":1}.
        /// </summary>
        static Notifications ParseNotifications(string html, int indexOfToast) {
            var openingCurlyBracket = html.IndexOf("{", indexOfToast, StringComparison.OrdinalIgnoreCase);
            if (openingCurlyBracket > -1) {
                var closingCurlyBracket = html.IndexOf("}", openingCurlyBracket + 1, StringComparison.OrdinalIgnoreCase);
                if (closingCurlyBracket > -1) {
                    var jsonString = html.Substring(openingCurlyBracket, closingCurlyBracket - openingCurlyBracket + 1);
                    jsonString = jsonString.Replace("\\\"", "\"");
                    var notifications = JsonConvert.DeserializeObject<Notifications>(jsonString);
                    return notifications;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks direct children only. An anchor whose class contains profile-pic gives the
        /// username and picture, and each div gives the joined text and the timestamp, with the
        /// last div winning. Anchors with no class, or without profile-pic, are skipped; continue
        /// here moves to the next child just as break would.
        /// </summary>
        static NewsFeedItem ParseFbContactJoinedActivity(HtmlNode fbJoinHtmlNode) {
            var fbContactJoinedItem = new FacebookContactJoinedFeedItem();
            foreach (var childNode in fbJoinHtmlNode.ChildNodes) {
                switch (childNode.Name) {
                    case "a":
                        var classAttributeOfASpan = childNode.Attributes["class"];
                        if (classAttributeOfASpan == null)
                            continue;
                        var valueOfAClass = classAttributeOfASpan.Value;
                        if (string.IsNullOrEmpty(valueOfAClass) || !valueOfAClass.Contains("profile-pic"))
                            continue;
                        ParseProfilePicture(fbContactJoinedItem, childNode);
                        break;
                    case "div":
                        fbContactJoinedItem.JoinedText = ParseJoinedText(childNode);
                        fbContactJoinedItem.TimestampString = ParseTimestampString(childNode);
                        break;
                }
            }
            return fbContactJoinedItem;
        }

        static string ParseJoinedText(HtmlNode joinedNode) {
            var pTags = joinedNode.ChildNodes;
            var join = from pTag in pTags.Where(childPTag => childPTag.Name.Equals("p"))
                       select pTag.InnerHtml into pTagInnerText
                       select HtmlDecode(pTagInnerText.Trim()) into result
                       select Regex.Replace(result.Replace("</a>", string.Empty), "<a.*?>", "@") into removedAnchorTag
                       select WebUtility.HtmlDecode(StripHtmlTags(removedAnchorTag));
            return join.FirstOrDefault();
        }

        /// <summary>
        /// Profile-pic anchors give the user, thumbnail anchors give the media id and thumbnail
        /// URL, and a div gives the mention text and the timestamp. The profile-pic test runs
        /// first, so a class containing both words is treated as the profile picture.
        /// </summary>
        static MentionFeeditem ParseMentionActivity(HtmlNode mentionNode) {
            var mentionFeedItem = new MentionFeeditem();
            foreach (var childNode in mentionNode.ChildNodes) {
                switch (childNode.Name) {
                    case "a":
                        var aAttribute = childNode.Attributes["class"];
                        if (aAttribute == null)
                            continue;
                        var aAttributeValue = aAttribute.Value;
                        if (string.IsNullOrEmpty(aAttributeValue))
                            continue;
                        if (aAttributeValue.Contains("profile-pic")) {
                            ParseProfilePicture(mentionFeedItem, childNode);
                        } else if (aAttributeValue.Contains("thumbnail")) {
                            var mediaData = ParseMediaThumbnailData(childNode);
                            if (mediaData == null)
                                continue;
                            mentionFeedItem.MediaId = mediaData[HtmlParsingConstants.MediaIdKey];
                            mentionFeedItem.MediaThumbnailUrl = mediaData[HtmlParsingConstants.ImageUrlKey];
                        }
                        break;
                    case "div":
                        mentionFeedItem.MentionText = ParseMentionText(childNode);
                        mentionFeedItem.TimestampString = ParseTimestampString(childNode);
                        break;
                }
            }
            return mentionFeedItem;
        }

        /// <summary>
        /// Copies the username and picture URL from the anchor into any NewsFeedItem subtype.
        /// Either value can be null when the href lacks a username parameter or the anchor has no
        /// img with a src.
        /// </summary>
        static void ParseProfilePicture(NewsFeedItem newsFeedItem, HtmlNode node) {
            var userData = ParseUserThumbnailData(node);
            if (userData != null) {
                newsFeedItem.Username = userData[HtmlParsingConstants.UsernameKey];
                newsFeedItem.ProfilePictureUrl = userData[HtmlParsingConstants.ProfilePictureUrlKey];
            }
        }

        /// <summary>
        /// Returns the text of the second direct p child (counter value 1), so the first p is
        /// skipped; returns null when there are fewer than two. Example: p elements [header, body]
        /// yield the decoded, tag-free body text.
        /// </summary>
        static string ParseMentionText(HtmlNode divNode) {
            var divChildNodes = divNode.ChildNodes;
            var pTagCounter = 0;
            foreach (var pTag in divChildNodes) {
                if (pTag.Name.Equals("p")) {
                    if (pTagCounter == 1) {
                        var innerHtml = pTag.InnerHtml;
                        var result = HtmlDecode(innerHtml.Trim());
                        var element = WebUtility.HtmlDecode(StripHtmlTags(result));
                        return element;
                    }
                    pTagCounter++;
                }
            }
            return null;
        }

        /// <summary>
        /// A follow request carries only user data: the profile-pic anchor is read and every other
        /// child, including any div, is ignored, so no timestamp is set.
        /// </summary>
        static FollowRequestFeedItem ParseFollowRequest(HtmlNode followingHtmlNode) {
            var followRequestItem = new FollowRequestFeedItem();
            foreach (var child in followingHtmlNode.ChildNodes) {
                var asNode = child.Name;
                string nodeName;
                switch (nodeName = asNode) {
                    case "a":
                        var aName = child.Attributes["class"];
                        if (aName != null) {
                            var aNameValue = aName.Value;
                            if (!string.IsNullOrEmpty(aNameValue) && aNameValue.Contains("profile-pic")) {
                                var userData = ParseUserThumbnailData(child);
                                if (userData != null) {
                                    followRequestItem.Username = userData[HtmlParsingConstants.UsernameKey];
                                    followRequestItem.ProfilePictureUrl = userData[HtmlParsingConstants.ProfilePictureUrlKey];
                                }
                            }
                        }
                        break;
                }
            }
            return followRequestItem;
        }

        /// <summary>
        /// Reads the profile-pic anchor for the user and a div for the timestamp; this item type
        /// carries no media.
        /// </summary>
        static FollowingFeedItem ParseFollowingActivity(HtmlNode followingHtmlNode) {
            var followingItem = new FollowingFeedItem();
            foreach (var child in followingHtmlNode.ChildNodes) {
                var asNode = child.Name;
                string nodeName;
                switch (nodeName = asNode) {
                    case "a":
                        var aName = child.Attributes["class"];
                        if (aName == null)
                            continue;
                        var aNameValue = aName.Value;
                        if (string.IsNullOrEmpty(aNameValue) || !aNameValue.Contains("profile-pic"))
                            continue;
                        ParseProfilePicture(followingItem, child);
                        break;
                    case "div":
                        followingItem.TimestampString = ParseTimestampString(child);
                        break;
                }
            }
            return followingItem;
        }

        /// <summary>
        /// Profile-pic anchors give the user, thumbnail anchors give the commented media, and a div
        /// gives both the comment text and the timestamp. A later div overwrites an earlier one.
        /// </summary>
        static CommentFeedItem ParseCommentActivity(HtmlNode commentHtmlNode) {
            var commentItem = new CommentFeedItem();
            foreach (var child in commentHtmlNode.ChildNodes) {
                var nodeName = child.Name;
                string node;
                switch (node = nodeName) {
                    case "a":
                        var className = child.Attributes["class"];
                        if (className == null)
                            continue;
                        var classValue = className.Value;
                        if (string.IsNullOrEmpty(classValue))
                            continue;

                        if (classValue.Contains("profile-pic")) {
                            ParseProfilePicture(commentItem, child);
                        } else if (classValue.Contains("thumbnail")) {
                            var mediaData = ParseMediaThumbnailData(child);
                            if (mediaData == null)
                                continue;
                            commentItem.MediaId = mediaData[HtmlParsingConstants.MediaIdKey];
                            commentItem.MediaThumbnailUrl = mediaData[HtmlParsingConstants.ImageUrlKey];
                        }
                        break;

                    case "div":
                        commentItem.CommentText = ParseCommentText(child);
                        commentItem.TimestampString = ParseTimestampString(child);
                        break;
                }
            }
            return commentItem;
        }

        /// <summary>
        /// Uses the first direct p only. The text after the user link is cut at whichever of '.' or
        /// ':' comes first after the first &lt;/a&gt;, which removes the lead-in phrase. Example:
        /// '&lt;a&gt;bob&lt;/a&gt; commented: nice.' has ':' before the final '.', so ' nice.' is
        /// kept and trimmed to 'nice.'. If neither character follows, the whole markup is kept. The
        /// p must contain &lt;/a&gt;, because otherwise IndexOf gets a start index of -1 and
        /// throws.
        /// </summary>
        static string ParseCommentText(HtmlNode divNode) {
            var divChildNodes = divNode.ChildNodes;
            foreach (var pTag in divChildNodes) {
                if (pTag.Name.Equals("p")) {
                    var innerHtml = pTag.InnerHtml;
                    var firstDotIndexOfClosingATagEnd = innerHtml.IndexOf('.', innerHtml.IndexOf("</a>", StringComparison.OrdinalIgnoreCase));
                    var firstDotIndexOfClosingATagStart = innerHtml.IndexOf(':', innerHtml.IndexOf("</a>", StringComparison.OrdinalIgnoreCase));
                    if (firstDotIndexOfClosingATagEnd > -1 && (firstDotIndexOfClosingATagStart < 0 || firstDotIndexOfClosingATagEnd < firstDotIndexOfClosingATagStart)) {
                        innerHtml = innerHtml.Substring(firstDotIndexOfClosingATagEnd + 1);
                    } else if (firstDotIndexOfClosingATagStart > -1) {
                        innerHtml = innerHtml.Substring(firstDotIndexOfClosingATagStart + 1);
                    }

                    var result = HtmlDecode(innerHtml.Trim());
                    var element = WebUtility.HtmlDecode(StripHtmlTags(result));
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces only these five numeric character references, for quote, apostrophe, ampersand,
        /// less-than and greater-than. Callers then strip tags and run WebUtility.HtmlDecode for
        /// named entities, so an encoded '&amp;#60;b&amp;#62;' first becomes '&lt;b&gt;' and is
        /// then removed as a tag.
        /// </summary>
        static string HtmlDecode(string text) {
            text = text.Replace("&#34;", "\"");
            text = text.Replace("&#39;", "'");
            text = text.Replace("&#38;", "&");
            text = text.Replace("&#60;", "<");
            text = text.Replace("&#62;", ">");
            return text;
        }

        /// <summary>
        /// Removes HTML from strings
        /// </summary>
        /// <param name="inputString">The text containing HTML</param>
        /// <returns>The text without HTML</returns>
        static string StripHtmlTags(string inputString) {
            // The lazy pattern removes each '<' up to the nearest '>'. Because '.' does not match
            // newlines, a tag split across lines is kept. Example: 'a <b>x</b>' becomes 'a x'.
            return Regex.Replace(inputString, "<.*?>", string.Empty);
        }

        /// <summary>
        /// Profile-pic anchors give the user who liked, thumbnail anchors give the liked media id
        /// and thumbnail URL, and a div gives the timestamp; the like text itself is not read.
        /// </summary>
        static LikeFeedItem ParseLikeActivity(HtmlNode likeActivityHtmlNode) {
            var likeActivityItem = new LikeFeedItem();
            foreach (var child in likeActivityHtmlNode.ChildNodes) {
                var nodeName = child.Name;
                string node;
                switch (node = nodeName) {
                    case "a":
                        var className = child.Attributes["class"];
                        if (className == null)
                            continue;
                        var classValue = className.Value;
                        if (string.IsNullOrEmpty(classValue))
                            continue;

                        if (classValue.Contains("profile-pic")) {
                            ParseProfilePicture(likeActivityItem, child);
                        } else if (classValue.Contains("thumbnail")) {
                            var mediaData = ParseMediaThumbnailData(child);
                            if (mediaData == null)
                                continue;
                            likeActivityItem.LikedMediaId = mediaData[HtmlParsingConstants.MediaIdKey];
                            likeActivityItem.LikedMediaThumbnailUrl = mediaData[HtmlParsingConstants.ImageUrlKey];
                        }
                        break;

                    case "div":
                        likeActivityItem.TimestampString = ParseTimestampString(child);
                        break;
                }
            }
            return likeActivityItem;
        }

        /// <summary>
        /// Parsed the same way as a like activity; the tagged photo is stored in the LikedMedia
        /// properties.
        /// </summary>
        static PhotoTaggedFeedItem ParseTaggedInPhotoActivity(HtmlNode photoTagHtmlNode) {
            var photoTagItem = new PhotoTaggedFeedItem();
            foreach (var child in photoTagHtmlNode.ChildNodes) {
                var nodeName = child.Name;
                string node;
                switch (node = nodeName) {
                    case "a":
                        var className = child.Attributes["class"];
                        if (className == null)
                            continue;
                        var classValue = className.Value;
                        if (string.IsNullOrEmpty(classValue))
                            continue;

                        if (classValue.Contains("profile-pic")) {
                            ParseProfilePicture(photoTagItem, child);
                        } else if (classValue.Contains("thumbnail")) {
                            var mediaData = ParseMediaThumbnailData(child);
                            if (mediaData == null)
                                continue;
                            photoTagItem.LikedMediaId = mediaData[HtmlParsingConstants.MediaIdKey];
                            photoTagItem.LikedMediaThumbnailUrl = mediaData[HtmlParsingConstants.ImageUrlKey];
                        }
                        break;

                    case "div":
                        photoTagItem.TimestampString = ParseTimestampString(child);
                        break;
                }
            }
            return photoTagItem;
        }

        /// <summary>
        /// Scans the direct children of the div for the first one with a data-timestamp attribute
        /// and returns its visible text, not the attribute value. Returns an empty string, not
        /// null, when there is none.
        /// </summary>
        static string ParseTimestampString(HtmlNode divNode) {
            var divChildNodes = divNode.ChildNodes;
            foreach (var child in divChildNodes) {
                if (child.Attributes[HtmlParsingConstants.DataTimestampClass] != null) {
                    var timestampString = child.InnerText;
                    return timestampString;
                }
            }
            return "";
        }

        /// <summary>
        /// The anchor must have an href, otherwise the indexer returns null and reading Value
        /// throws. The username comes from the href query and the picture URL from the src of the
        /// first direct img child, and either can be null. Both keys are always present.
        /// </summary>
        static Dictionary<string, string> ParseUserThumbnailData(HtmlNode aTagNode) {
            var username = ParseUsername(aTagNode.Attributes["href"].Value);
            var imageTags = aTagNode.ChildNodes;
            var profilePictureUrl = (from child in imageTags.Where(child => child.Name.Equals("img"))
                                     select ParseImageUrl(child)).FirstOrDefault();
            var parsedData = new Dictionary<string, string> {
                { HtmlParsingConstants.UsernameKey, username },
                { HtmlParsingConstants.ProfilePictureUrlKey, profilePictureUrl }
            };
            return parsedData;
        }

        static string ParseUsername(string value) {
            return GetValueFromQueryString(value, HtmlParsingConstants.UsernameQueryParameter);
        }

        /// <summary>
        /// The media id is the id query parameter of a thumbnail anchor's href.
        /// </summary>
        static string ParseMediaId(string value) {
            return GetValueFromQueryString(value, HtmlParsingConstants.IdQueryParameter);
        }

        /// <summary>
        /// Reads the query of the href (relative or absolute). Returns null when the parameter is
        /// absent.
        /// </summary>
        static string GetValueFromQueryString(string value, string queryParameter) {
            // Passes the query with its leading '?', which ParseQueryString strips. When there is
            // no query it passes null, which gives an empty dictionary and a null result. Example:
            // '/p/?id=42&username=bob' with 'id' gives '42'. Values are returned without URL
            // decoding.
            int query = value.IndexOf('?');
            var queryParams = ParseQueryString(query < 0 ? null : value.Substring(query));
            if (queryParams.ContainsKey(queryParameter))
                return queryParams[queryParameter];
            return null;
        }

        /// <summary>
        /// The media counterpart of ParseUserThumbnailData: the media id comes from the id query
        /// parameter and the image URL from the src of the first direct img child. Both keys are
        /// always present, with null values when the data is missing; an anchor without href
        /// throws.
        /// </summary>
        static Dictionary<string, string> ParseMediaThumbnailData(HtmlNode aTagNode) {
            var mediaId = ParseMediaId(aTagNode.Attributes["href"].Value);
            var imageTags = aTagNode.ChildNodes;
            var imageUrl = (from child in imageTags.Where(child => child.Name.Equals("img"))
                            select ParseImageUrl(child)).FirstOrDefault();
            var parsedData = new Dictionary<string, string> {
                { HtmlParsingConstants.MediaIdKey, mediaId },
                { HtmlParsingConstants.ImageUrlKey, imageUrl }
            };
            return parsedData;
        }

        /// <summary>
        /// Returns null rather than throwing when the img has no src attribute.
        /// </summary>
        static string ParseImageUrl(HtmlNode imageTagNode) {
            var source = imageTagNode.Attributes["src"];
            if (source != null)
                return source.Value;
            return null;
        }

        /// <summary>
        /// Splits on '&amp;', then on '=', and keeps the first two parts, so 'a=1=2' yields '1'.
        /// Every pair needs an '=': a segment like 'flag', or the empty one in 'a=1&amp;&amp;b=2',
        /// throws IndexOutOfRangeException, and a repeated key throws ArgumentException from
        /// ToDictionary. Null or empty input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string queryParameters) {
            if (string.IsNullOrEmpty(queryParameters))
                return new Dictionary<string, string>();

            var valuesToParse = queryParameters;
            if (queryParameters.StartsWith("?"))
                valuesToParse = queryParameters.Substring(1);

            var queryParams = valuesToParse.Split('&');

            return queryParams.Select(s => s.Split('=')).ToDictionary(data => data[0], data => data[1]);
        }

        /// <summary>
        /// Maps the name of each input that has a checked attribute to its value; unchecked inputs
        /// are absent from the result. A checked input without a name throws because its key would
        /// be null, and two checked inputs sharing a name throw on the duplicate key.
        /// </summary>
        public static Dictionary<string, string> ParsePushNotificationSettings(string html) {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);
            var inputNodes = htmlDoc.DocumentNode.Descendants("input");
            return inputNodes.Where(button => button.HasAttributes && (button.Attributes.Contains("checked")))
                .ToDictionary(button => button.GetAttributeValue("name", null), button => button.GetAttributeValue("value", null));
        }
    }
}
