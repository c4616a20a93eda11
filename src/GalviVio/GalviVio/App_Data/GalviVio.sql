-- 星河实验室预约的表（SQL Server；SQL Server 替身用它创建 SQLite 数据库）
create table BindUser (
    wid nvarchar(50) not null primary key,  -- 微信 openid
    uid nvarchar(50) not null               -- 学号或工号
);
create table student (
    id nvarchar(50) not null primary key    -- 学号
);
create table teacher (
    id nvarchar(50) not null primary key    -- 工号
);
create table hdulab (
    id nvarchar(50) not null primary key,
    name nvarchar(50) not null,
    [status] char(1) not null default '0',  -- '0' 空闲，'1' 已预约
    cname nvarchar(50) null,                -- 课程
    num nvarchar(50) null,                  -- 人数
    ownerid nvarchar(50) null               -- 预约者的 openid
);
