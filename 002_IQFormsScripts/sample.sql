-- The sample module 1: a radio question whose "Yes" shows the drop-down question, a check box
-- question, a masked text answer and a free text answer.
SET search_path = PCK_QUESTIONNAIRES;
INSERT INTO module VALUES (1, 'Intake screening', 'document.title = "Intake screening";');
INSERT INTO topic VALUES (1, 1, 'Smoking'), (1, 2, 'Health');
INSERT INTO question VALUES (1, 1, 1, 'Do you smoke?'), (1, 1, 2, 'How many cigarettes a day?'),
    (1, 2, 3, 'Which of these have you had this week?'), (1, 2, 4, 'Your phone number'), (1, 2, 5, 'Anything else?');
INSERT INTO response VALUES (1, 1, 1, 1, 'Yes', 1), (2, 1, 1, 1, 'No', 1), (3, 1, 1, 2, NULL, 4),
    (4, 1, 2, 3, 'Cough', 2), (5, 1, 2, 3, 'Fatigue', 2), (6, 1, 2, 3, 'Fever', 2),
    (7, 1, 2, 4, NULL, 3), (8, 1, 2, 5, NULL, 3);
INSERT INTO response_option VALUES (3, 1, '1 to 5'), (3, 2, '6 to 10'), (3, 3, 'More than 10');
INSERT INTO skip_pattern VALUES (1, '''q2''', NULL);
INSERT INTO mask VALUES (7, '(999) 999-9999');
