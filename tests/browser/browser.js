// Debian's chromium driven by playwright-core, with pages that record their errors and dialogs.
const assert = require('node:assert');
const { chromium } = require('playwright-core');

const baseUrl = process.env.BASE_URL || 'http://127.0.0.1:8080';

function launch() {
    return chromium.launch({
        executablePath: '/usr/bin/chromium',
        args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update',
            '--disable-sync', '--no-first-run']
    });
}

async function open(browser, path) {
    const page = await (await browser.newContext()).newPage();
    page.errors = [];
    page.dialogs = [];
    page.on('pageerror', error => page.errors.push(error.message));
    page.on('dialog', dialog => { page.dialogs.push(dialog.message()); dialog.accept(); });
    await page.goto(baseUrl + path);
    return page;
}

function assertNoErrors(page) {
    assert.deepStrictEqual(page.errors, []);
}

// The texts and values that HierarchicData.asmx lists under a key.
async function children(key) {
    const response = await fetch(baseUrl + '/HierarchicData.asmx/GetChildren', {
        method: 'POST',
        headers: { 'Content-Type': 'application/json; charset=utf-8' },
        body: JSON.stringify({ contextKey: key })
    });
    assert.strictEqual(response.status, 200);
    return (await response.json()).d.map(item => JSON.parse(item));
}

module.exports = { baseUrl, launch, open, assertNoErrors, children };
