-- Seed rows of the PDM server stand-in: people to log in as, a folder with a sub-folder, a
-- product class with a product and a part.
insert into Sys_Person (name, staffno, password, rights) values
    ('designer', 'S001', 'designer', 'CreoTookAddIn;CheckOutIn;CheckOutInRev;View'),
    ('guest', 'S002', 'guest', 'View'),
    ('viewer', 'S003', 'viewer', 'CreoTookAddIn;View'),
    ('drafter', 'S004', 'drafter', 'CreoTookAddIn;CheckOutIn;CheckOutInRev;View');
insert into Pdm_Folder (classtype, name) values ('PdmFolder', '设计文档'), ('PdmFolder', '结构件');
insert into Pdm_FolderHierarchy (a_objid, a_classtype, b_objid, b_classtype) values (1, 'PdmFolder', 2, 'PdmFolder');
insert into Plm_ProductClassification (classtype, name) values ('PlmProductClassification', '泵类');
insert into Plm_Product (classtype, name) values ('PlmProduct', '离心泵');
insert into Plm_Part (classtype, name) values ('PlmPart', '泵体');
insert into Plm_ProductClsProduct (a_objid, a_classtype, b_objid, b_classtype) values (1, 'PlmProductClassification', 1, 'PlmProduct');
insert into Plm_ProductPart (a_objid, a_classtype, b_objid, b_classtype) values (1, 'PlmProduct', 1, 'PlmPart');
insert into Sys_Parameter (app, name, value) values ('PDM', 'ProductTree_InitLevel', '2');
