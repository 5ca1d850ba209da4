-- Stand-in for the workflow's Oracle database: the tables the service reads and the DBPKG_USERSIDE
-- procedures as PostgreSQL functions (a procedure's cursor is the function's result set).
CREATE TABLE IF NOT EXISTS notifications (
    id serial PRIMARY KEY,
    email_from text, email_to text, subject text, body text,
    imagepath text,                 -- formName#UserName
    workflowid text, activityname text, documentid integer, username text,
    bodytemplate integer,           -- 0 initiator, 1 action or notified
    is_send integer NOT NULL DEFAULT 0,
    creation_date timestamp NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS task_date_controls (task_id integer, control_id text, control_value text);
CREATE TABLE IF NOT EXISTS workflow_documents (workflow_id text, attachments text, user_name text, creation_date timestamp DEFAULT now());

CREATE SCHEMA IF NOT EXISTS dbpkg_userside;

CREATE OR REPLACE FUNCTION dbpkg_userside.dbp_get_notifications()
RETURNS TABLE ("ID" integer, "EMAIL_From" text, "EMAIL_To" text, "Subject" text, "Body" text, "ImagePath" text,
    "WorkflowID" text, "ActivityName" text, "DocumentID" integer, "UserName" text, "BodyTemplate" integer,
    "IS_SEND" integer, "CREATION_DATE" timestamp)
LANGUAGE sql AS $$
    SELECT id, email_from, email_to, subject, body, imagepath, workflowid, activityname, documentid, username,
        bodytemplate, is_send, creation_date
    FROM notifications WHERE is_send = 0 ORDER BY id
$$;

-- P_XML_CONTENT: <Notifications><Notification><ID/><IS_SEND/>...</Notification></Notifications>
CREATE OR REPLACE FUNCTION dbpkg_userside.dbp_write_notification(p_xml_content text, p_body text)
RETURNS void LANGUAGE sql AS $$
    UPDATE notifications n SET is_send = x.is_send
    FROM xmltable('/Notifications/Notification' PASSING xmlparse(document p_xml_content)
        COLUMNS id integer PATH 'ID', is_send integer PATH 'IS_SEND') x
    WHERE n.id = x.id AND n.is_send = 0
$$;

CREATE OR REPLACE FUNCTION dbpkg_userside.dbp_update_notificationerror(p_notification_id text, p_is_send integer)
RETURNS void LANGUAGE sql AS $$
    UPDATE notifications SET is_send = p_is_send WHERE id = p_notification_id::integer
$$;

CREATE OR REPLACE FUNCTION dbpkg_userside.gettaskdatecontrols(p_taskid integer)
RETURNS TABLE ("CONTROL_ID" text, "CONTROL_VALUE" text)
LANGUAGE sql AS $$
    SELECT control_id, control_value FROM task_date_controls WHERE task_id = p_taskid
$$;

CREATE OR REPLACE FUNCTION dbpkg_userside.dbp_get_workflow_documents(p_workflow_id text)
RETURNS TABLE (attachments text, user_name text, creation_date timestamp)
LANGUAGE sql AS $$
    SELECT attachments, user_name, creation_date FROM workflow_documents WHERE workflow_id = p_workflow_id
$$;
