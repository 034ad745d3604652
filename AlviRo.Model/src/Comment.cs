using System;

namespace AlviRo.Model
{
    /// <summary>
    /// A user comment on an app, with an optional reply.
    /// </summary>
    public class Comment
    {
        /// <summary>
        /// 评论Id
        /// </summary>
        public string CommentId { get; set; }

        /// <summary>
        /// 评论内容
        /// </summary>
        public string CommentContent { get; set; }

        /// <summary>
        /// 软件Id
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public string MemberId { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string MemberName { get; set; }


        private string postTime;
        /// <summary>
        /// 发表时间
        /// </summary>
        public string PostTime 
        {
            // Keeps only the text before the first space, dropping the time of day. Throws if
            // PostTime was never set.
            get { return postTime.Split(' ')[0]; }
            set { postTime = value; }
        }

        /// <summary>
        /// 回复内容
        /// </summary>
        public string ReplyContent { get; set; }

        /// <summary>
        /// 回复时间 
        /// </summary>
        public string ReplyTime { get; set; }
    }
}
