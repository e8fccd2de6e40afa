INSERT INTO Lists (ListName, Value, Text) VALUES ('DataType', 'Integer', 'Integer'), ('Country', 'FR', 'France'), ('Country', 'DE', 'Germany');
INSERT INTO ProfilePropertyDefinition (PortalID, PropertyCategory, PropertyName, ViewOrder, DataType) SELECT 1, 'Basic', 'Age', 20, EntryID FROM Lists WHERE ListName = 'DataType' AND Value = 'Integer';
UPDATE ProfilePropertyDefinition SET DefaultVisibility = 0 WHERE PropertyName IN ('FirstName', 'City', 'Country', 'Age');
INSERT INTO Users (UserID, Username, DisplayName, Email, CreatedOnDate, LastLoginDate) VALUES
    (2, 'alice', 'Alice Martin', 'alice@example.org', '2024-01-10 10:00:00', '2026-12-01 09:00:00'),
    (3, 'bob', 'Bob Stone', 'bob@example.org', '2024-03-05 11:00:00', '2026-11-20 09:00:00'),
    (4, 'carol', 'Carol Smith', 'carol@example.org', '2025-02-01 12:00:00', NULL),
    (5, 'dave', 'Dave Brown', 'dave@example.org', '2025-06-15 08:00:00', '2026-10-01 09:00:00');
INSERT INTO UserPortals (UserId, PortalId) VALUES (2, 1), (3, 1), (4, 1), (5, 1);
INSERT INTO Roles (PortalID, RoleName) VALUES (1, 'Staff');
INSERT INTO UserRoles (UserID, RoleID) SELECT u.UserID, r.RoleID FROM Users u JOIN Roles r ON r.PortalID = 1 AND r.RoleName = 'Registered Users' WHERE u.UserID BETWEEN 2 AND 5;
INSERT INTO UserRoles (UserID, RoleID) SELECT u.UserID, r.RoleID FROM Users u JOIN Roles r ON r.PortalID = 1 AND r.RoleName = 'Staff' WHERE u.UserID IN (2, 5);
INSERT INTO UserRoles (UserID, RoleID) SELECT 2, r.RoleID FROM Roles r WHERE r.PortalID = 1 AND r.RoleName = 'Administrators';
INSERT INTO UserProfile (UserID, PropertyDefinitionID, PropertyValue) SELECT v.UserID, d.PropertyDefinitionID, v.PropertyValue FROM (
    SELECT 2 AS UserID, 'FirstName' AS PropertyName, 'Alice' AS PropertyValue UNION ALL SELECT 2, 'City', 'Paris' UNION ALL SELECT 2, 'Country', 'FR' UNION ALL SELECT 2, 'Age', '34' UNION ALL
    SELECT 3, 'FirstName', 'Bob' UNION ALL SELECT 3, 'City', 'Berlin' UNION ALL SELECT 3, 'Country', 'DE' UNION ALL SELECT 3, 'Age', '9' UNION ALL
    SELECT 4, 'FirstName', 'Carol' UNION ALL SELECT 4, 'City', 'Paris' UNION ALL SELECT 4, 'Age', '51' UNION ALL
    SELECT 5, 'FirstName', 'Dave' UNION ALL SELECT 5, 'City', 'Lyon' UNION ALL SELECT 5, 'Country', 'FR' UNION ALL SELECT 5, 'Age', '27') v
    JOIN ProfilePropertyDefinition d ON d.PortalID = 1 AND d.PropertyName = v.PropertyName;
