-- PostgreSQL stand-in for the Oracle package PCK_QUESTIONNAIRES: its tables, and one function
-- for each procedure that CQuestionnaire calls, taking the parameter names the code passes and
-- returning the columns it reads. Loading it again starts from empty tables.
DROP SCHEMA IF EXISTS PCK_QUESTIONNAIRES CASCADE;
CREATE SCHEMA PCK_QUESTIONNAIRES;
SET search_path = PCK_QUESTIONNAIRES;

CREATE TABLE module (mid bigint PRIMARY KEY, title text NOT NULL, clientside_code text);
CREATE TABLE topic (mid bigint REFERENCES module, tid bigint, title text NOT NULL, PRIMARY KEY (mid, tid));
CREATE TABLE question (mid bigint, tid bigint, qid bigint, question_text text NOT NULL,
    PRIMARY KEY (mid, tid, qid), FOREIGN KEY (mid, tid) REFERENCES topic);
-- display_type: 1 radio button, 2 check box, 3 text, 4 and 22 drop-down list of options.
CREATE TABLE response (rid bigint PRIMARY KEY, mid bigint, tid bigint, qid bigint, response_text text,
    display_type int NOT NULL, FOREIGN KEY (mid, tid, qid) REFERENCES question);
CREATE TABLE response_option (rid bigint REFERENCES response, oid bigint, option_text text NOT NULL, PRIMARY KEY (rid, oid));
-- skip_show and skip_hide list the ids of the question blocks, each in single quotes.
CREATE TABLE skip_pattern (rid bigint PRIMARY KEY REFERENCES response, skip_show text, skip_hide text);
CREATE TABLE mask (rid bigint PRIMARY KEY REFERENCES response, mask text NOT NULL);
CREATE SEQUENCE intake_id_seq;

CREATE FUNCTION GetModuleRS("pi_nMID" bigint)
RETURNS TABLE ("MID" bigint, "MODULE" text, "CLIENTSIDE_CODE" text) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT mid, title, clientside_code FROM module WHERE mid = "pi_nMID"
$$;

CREATE FUNCTION GetModuleTopicRS("pi_nMID" bigint)
RETURNS TABLE ("TID" bigint, "TOPIC_TITLE" text) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT tid, title FROM topic WHERE mid = "pi_nMID" ORDER BY tid
$$;

CREATE FUNCTION GetQuestionRS("pi_nMID" bigint, "pi_nTID" bigint)
RETURNS TABLE ("QID" bigint, "QUESTION_TEXT" text) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT qid, question_text FROM question WHERE mid = "pi_nMID" AND tid = "pi_nTID" ORDER BY qid
$$;

CREATE FUNCTION GetResponseRS("pi_nMID" bigint, "pi_nTID" bigint, "pi_nQID" bigint)
RETURNS TABLE ("RID" bigint, "RESPONSE" text, "DISPLAY_TYPE" int) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT rid, response_text, display_type FROM response
    WHERE mid = "pi_nMID" AND tid = "pi_nTID" AND qid = "pi_nQID" ORDER BY rid
$$;

CREATE FUNCTION GetStatData("pi_nMID" bigint, "pi_nTID" bigint, "pi_nQID" bigint, "pi_nRID" bigint)
RETURNS TABLE ("OID" bigint, "OPTION_TEXT" text) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT o.oid, o.option_text FROM response_option o JOIN response r ON r.rid = o.rid
    WHERE r.mid = "pi_nMID" AND r.tid = "pi_nTID" AND r.qid = "pi_nQID" AND r.rid = "pi_nRID" ORDER BY o.oid
$$;

CREATE FUNCTION GetSkipPatternRS("pi_nMID" bigint)
RETURNS TABLE (rid bigint, skip_show text, skip_hide text) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT s.rid, s.skip_show, s.skip_hide FROM skip_pattern s JOIN response r ON r.rid = s.rid
    WHERE r.mid = "pi_nMID" ORDER BY s.rid
$$;

CREATE FUNCTION GetMaskRS("pi_nMID" bigint)
RETURNS TABLE ("RID" bigint, "MASK" text) LANGUAGE sql STABLE
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT m.rid, m.mask FROM mask m JOIN response r ON r.rid = m.rid WHERE r.mid = "pi_nMID" ORDER BY m.rid
$$;

CREATE FUNCTION GetNewIntakeID()
RETURNS TABLE ("INTAKE_ID" bigint) LANGUAGE sql
SET search_path = PCK_QUESTIONNAIRES AS $$
    SELECT nextval('intake_id_seq')
$$;
