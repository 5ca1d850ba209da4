/*
 * Holds one outgoing notification as plain get/set properties with no validation or behaviour. The
 * service's timer reads ID and ImagePath when sending, dequeuing and cleaning up images.
 */
using System;
using System.Drawing.Imaging;
using ESKA.Workflow.Configuration;
using System.Data.OracleClient;
using System.Transactions;

namespace WFLHTMLCONVERTOR
{
    public class Notification
    {
        #region Properties
        private string _id;
        public string ID { get { return _id; } set { _id = value; } }

        private string _from;
        public string From { get { return _from; } set { _from = value; } }

        private string _to;
        public string To { get { return _to; } set { _to = value; } }

        private string _subject;
        public string Subject { get { return _subject; } set { _subject = value; } }

        private string _body;
        public string Body { get { return _body; } set { _body = value; } }

        private string _imagePath;
        /// <summary>
        /// May contain '#'-separated segments; the sender uses the first segment to locate the
        /// matching "Crop.png" file.
        /// </summary>
        public string ImagePath { get { return _imagePath; } set { _imagePath = value; } }

        private string _workflowID;
        public string WorkflowID { get { return _workflowID; } set { _workflowID = value; } }

        private string _activityName;
        public string ActivityName { get { return _activityName; } set { _activityName = value; } }

        /// <summary>
        /// Stored as an int, unlike ID and WorkflowID, which are strings.
        /// </summary>
        private int _iDocumentID;
        public int DocumentID { get { return _iDocumentID; } set { _iDocumentID = value; } }

        private string _userName;
        public string UserName { get { return _userName; } set { _userName = value; } }

        private NotificationBodyTemplate _bodyTemplate;
        public NotificationBodyTemplate BodyTemplate { get { return _bodyTemplate; } set { _bodyTemplate = value; } }

        private DateTime _creationDate;
        public DateTime CreationDate { get { return _creationDate; } set { _creationDate = value; } }
        #endregion
    }
}
