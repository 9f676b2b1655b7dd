-- KitLog Pro 2.0 database: the tables and columns that klconvert writes and reads.
CREATE TABLE projects (
	plane_number_id INTEGER PRIMARY KEY,
	country VARCHAR(50),
	owner_name VARCHAR(50),
	owner_address VARCHAR(50),
	owner_city VARCHAR(50),
	owner_state VARCHAR(50),
	owner_zip VARCHAR(50),
	kit_manufacturer VARCHAR(50),
	kit_model VARCHAR(50),
	kit_serial_number VARCHAR(50),
	engine_type VARCHAR(50),
	engine_model VARCHAR(50),
	horse_power VARCHAR(50),
	engine_serial_number VARCHAR(50),
	prop_manufacturer VARCHAR(50),
	prop_model_number VARCHAR(50),
	prop_serial_number VARCHAR(50),
	prop_type VARCHAR(50),
	kit_reg_num VARCHAR(50)
);

CREATE TABLE expense_categories (
	expense_category_id INTEGER PRIMARY KEY,
	expense_category_name VARCHAR(50)
);
INSERT INTO expense_categories (expense_category_name) VALUES ('None');

CREATE TABLE partners (
	partner_id INTEGER PRIMARY KEY,
	partner_name VARCHAR(50)
);

CREATE TABLE vendors (
	vendor_id INTEGER PRIMARY KEY,
	vendor_name VARCHAR(50),
	vendor_addr1 VARCHAR(50),
	vendor_addr2 VARCHAR(50),
	vendor_city VARCHAR(50),
	vendor_state VARCHAR(50),
	vendor_zip VARCHAR(20),
	vendor_url VARCHAR(255),
	plane_number_id INTEGER
);

CREATE TABLE vendor_phones (
	vendor_id INTEGER,
	vendor_contact_email VARCHAR(128),
	phone_description VARCHAR(1),
	phone_number VARCHAR(50),
	phone_extension VARCHAR(8),
	vendor_contact_name VARCHAR(50)
);

CREATE TABLE vendor_items (
	vendor_item_notes VARCHAR(256),
	item_number VARCHAR(50),
	item_description VARCHAR(50),
	item_price DOUBLE,
	vendor_id INTEGER
);

CREATE TABLE expenses (
	expense_id INTEGER PRIMARY KEY,
	expense_date DATETIME,
	vendor_id INTEGER,
	expense_category_id INTEGER,
	expense_description VARCHAR(30),
	expense_total_cost DOUBLE,
	expense_total_tax DOUBLE,
	expense_notes VARCHAR(2048),
	plane_number_id INTEGER
);

CREATE TABLE expense_line_item (
	expense_id INTEGER,
	item_name VARCHAR(30),
	item_quantity DOUBLE,
	item_cost DOUBLE,
	item_tax DOUBLE
);

CREATE TABLE work_logs (
	work_log_id INTEGER PRIMARY KEY,
	comments TEXT,
	partner_id INTEGER,
	expense_category_id INTEGER,
	date_of_work DATETIME,
	number_of_hours DOUBLE,
	short_description VARCHAR(50),
	caption_1 VARCHAR(255),
	caption_2 VARCHAR(255),
	caption_3 VARCHAR(255),
	manual_ref_number VARCHAR(50),
	plane_number_id INTEGER,
	picture_status VARCHAR(3),
	photo_1 BLOB,
	photo_2 BLOB,
	photo_3 BLOB
);
