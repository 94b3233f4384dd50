-- Small working replacement of the PDM server: its database. One table a class and one a link
-- type, named by the rule Pdm3DDocumentRev -> Pdm_3DDocumentRev. Object tables hold objid,
-- classtype, their named columns and the other properties in props; link tables hold the two
-- ends (a_*, b_*), their named columns and props.
create table Sys_Person (objid bigserial primary key, classtype text default 'SysPerson', name text, staffno text,
    password text, rights text, props jsonb not null default '{}');
create table Sys_Parameter (app text, name text, value text);
create table Sys_Config (name text primary key, value text);
create table Sys_Signature (objid bigserial primary key, doc_objid bigint, doc_classtype text,
    namelocation text, signcontent text, timelocation text, timecontent text);
create table Sys_File (objid bigserial primary key, classtype text default 'SysFile', name text, md5 text, content bytea,
    props jsonb not null default '{}');

create function pdm_object_table(t text) returns void language plpgsql as $$
begin
    execute format('create table %s (objid bigserial primary key, classtype text, name text, lifestate text,
        revno text, itrno text, creator text, creationdate text, lastmodifier text, lastmodifydate text,
        props jsonb not null default ''{}'')', t);
end $$;
select pdm_object_table(t) from unnest(array['Pdm_Folder', 'Plm_ProductClassification', 'Plm_Product', 'Plm_Part',
    'Pdm_3DDocumentRev', 'Pdm_3DDocumentItr', 'Plm_Folder', 'Sys_DocumentRev']) t;
alter table Pdm_3DDocumentRev add column doccode text;

create function pdm_link_table(t text) returns void language plpgsql as $$
begin
    execute format('create table %s (objid bigserial primary key, a_objid bigint, a_classtype text,
        b_objid bigint, b_classtype text, props jsonb not null default ''{}'')', t);
end $$;
select pdm_link_table(t) from unnest(array['Pdm_FolderHierarchy', 'Plm_ProductClsHierarchy', 'Plm_ProductClsProduct',
    'Plm_ProductPart', 'Plm_ProductFolder', 'Plm_PartHierarchy', 'Pdm_Folder3DDocument', 'Pdm_3DDocumentRevHierarchy',
    'Pdm_3DDocumentRevModelDrawing', 'Pdm_3DDocumentInFolder', 'Pdm_3DDocumentCheckedout', 'Pdm_3DDocumentRevLocker',
    'Pdm_3DDocumentRevItr', 'Pdm_3DDocumentItrFile', 'Pdm_Part3DDocument', 'Plm_FolderHierarchy', 'Plm_FolderDocument']) t;
alter table Pdm_3DDocumentRevLocker add column path text, add column checkoutType text;
alter table Pdm_3DDocumentInFolder add column reference text;
alter table Pdm_3DDocumentCheckedout add column path text;

-- The drawing-release system stand-in: each send stores its folder and its documents with their files.
create table Drs_Folder (objid bigserial primary key, name text, props jsonb not null default '{}', sentat timestamp default now());
create table Drs_Document (objid bigserial primary key, folder_objid bigint, name text, props jsonb not null default '{}', content bytea);
